/// <summary>
/// The game's released versions, packed as Quavarel.Version numbers (major &lt;&lt; 24 | minor
/// &lt;&lt; 16 | patch), for the versioned load and save methods.
/// </summary>
public static class GameVersion
{
    public static class Versions
    {
        public const uint Version_2_0_3 = 0x02000003;
        public const uint Version_2_0_4 = 0x02000004;
        public const uint Version_2_0_6 = 0x02000006;
        public const uint Version_2_0_7 = 0x02000007;
        public const uint Version_2_0_8 = 0x02000008;
        public const uint Version_2_0_9 = 0x02000009;
        public const uint Version_2_0_10 = 0x0200000A;
        public const uint Version_2_1_0 = 0x02010000;
        public const uint Version_2_1_1 = 0x02010001;
        public const uint Version_2_1_2 = 0x02010002;
        public const uint Version_2_1_3 = 0x02010003;
    }
}
