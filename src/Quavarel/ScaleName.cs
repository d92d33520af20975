namespace Quavarel
{
    /// <summary>
    /// Suffixes of big numbers, one per factor of 1000 (MathTools.AdjustNumber counts the
    /// factors; the name is shown as the suffix). Past the last one numbers show as exponents.
    /// </summary>
    public enum ScaleName
    {
        Unit, K, M, B, T,
        aa, ab, ac, ad, ae, af, ag, ah, ai, aj, ak, al, am, an, ao, ap, aq, ar, @as, at, au, av, aw, ax, ay, az,
        ba, bb, bc, bd, be, bf, bg, bh, bi, bj, bk, bl, bm, bn, bo, bp, bq, br, bs, bt, bu, bv, bw, bx, by, bz
    }
}
