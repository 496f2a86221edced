namespace JalleTro.Utils
{
    /// <summary>The display's scale against 96 DPI.</summary>
    public struct Scale
    {
        public Scale(double scaleX, double scaleY)
        {
            ScaleX = scaleX;
            ScaleY = scaleY;
        }

        public double ScaleX { get; }
        public double ScaleY { get; }
    }
}
