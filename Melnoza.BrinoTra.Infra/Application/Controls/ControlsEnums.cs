namespace Melnoza.BrinoTra.Infra.Application.Controls
{
    public static class ControlsEnums
    {
        /// <summary>
        /// Where a button's image stands beside its text.
        /// </summary>
        public enum ImageOrientationEnum
        {
            ImageToLeft,
            ImageOnTop,
            ImageToRight,
            ImageOnBottom
        }
    }
}
