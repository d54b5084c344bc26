namespace BelriTia
{
    /// <summary>
    /// A parsed test-pattern name (FrameConvert.IsTestPatName): the pattern kind (0 solid, 2 ramp,
    /// 3 grid, 4 CTS), its colours and its numeric arguments.
    /// </summary>
    public class TestPatDesc
    {
        public int testPat;
        public string name;
        public System.Windows.Media.Color[] clr;
        public double[] darg;
        public int[] iarg;
    }
}
