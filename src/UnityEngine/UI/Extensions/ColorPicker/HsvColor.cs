/*
 * An HSV color with hue stored in degrees and saturation and value stored as given. The normalized
 * hue divides by 360 and its setter multiplies back, so an H of 180 reads as 0.5, while saturation
 * and value pass through as floats.
 */
namespace UnityEngine.UI.Extensions.ColorPicker
{
    public struct HsvColor
    {
        public double H;
        public double S;
        public double V;

        public float NormalizedH
        {
            get { return (float) H/360f; }
            set { H = value * 360d; }
        }
        public float NormalizedS
        {
            get { return (float) S; }
            set { S = value; }
        }
        public float NormalizedV
        {
            get { return (float) V; }
            set { V = value; }
        }

        public HsvColor(double h, double s, double v)
        {
            H = h;
            S = s;
            V = v;
        }

        public override string ToString()
        {
            // Each part is printed with two decimals in the current culture, for example
            // {180.00,0.50,1.00}.
            return "{" + H.ToString("f2") + "," + S.ToString("f2") + "," + V.ToString("f2") + "}";
        }
    }
}
