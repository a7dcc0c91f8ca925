namespace Lanviro
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Settings shared by the dialogs: the colour pickers' custom colours and the UI translation
    /// </summary>
    public static class LanviroSetup
    {
        private static readonly ResourceManager translations = new ResourceManager("Lanviro.BRANOVEL.Translations", typeof(LanviroSetup).Assembly);

        /// <summary>
        /// Custom colours of the colour dialog, kept between the dialogs; null until one is confirmed
        /// </summary>
        public static int[] CustomColors { get; set; }

        /// <summary>
        /// Returns the text in the current UI language, or the text itself where there is no translation
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string Translate(string text)
        {
            return translations.GetString(text, CultureInfo.CurrentUICulture) ?? text;
        }
    }
}
