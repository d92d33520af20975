namespace Quavarel
{
    /// <summary>
    /// A stat adjustment in three parts: Result = Flat * (1 + PercentIncrementing) *
    /// PercentCompounding. A value type, so copies can be changed freely.
    /// </summary>
    public struct Modifier
    {
        public double Flat;
        public double PercentIncrementing;
        public double PercentCompounding;

        /// <summary>Changes nothing when combined: no flat part, no increment, factor 1.</summary>
        public static Modifier Identity()
        {
            return new Modifier { Flat = 0, PercentIncrementing = 0, PercentCompounding = 1 };
        }

        public double Result
        {
            get { return Flat * (1.0 + PercentIncrementing) * PercentCompounding; }
        }

        /// <summary>
        /// Stacks two layers: flat parts and increments add up, compounding factors multiply.
        /// </summary>
        public static Modifier operator *(Modifier a, Modifier b)
        {
            return new Modifier
            {
                Flat = a.Flat + b.Flat,
                PercentIncrementing = a.PercentIncrementing + b.PercentIncrementing,
                PercentCompounding = a.PercentCompounding * b.PercentCompounding
            };
        }

        public override string ToString()
        {
            return string.Format("(flat {0}, +{1}, x{2} = {3})", Flat, PercentIncrementing, PercentCompounding, Result);
        }
    }
}
