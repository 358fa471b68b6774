// Stand-in for Babelfish (device languages plugin): the device's preferred languages, here the machine's
// UI culture (System.Globalization.CultureInfo.CurrentUICulture); none when the culture is invariant.
using System.Collections.Generic;
using System.Globalization;

public class BabelfishLanguage
{
    // the ISO 15924 script subtag, e.g. "Hant" for traditional Chinese; null when the culture names none
    public string script;
}

public static class Babelfish
{
    public static List<BabelfishLanguage> GetAllLanguages()
    {
        var languages = new List<BabelfishLanguage>();
        CultureInfo culture = CultureInfo.CurrentUICulture;
        if (culture.Name == string.Empty)
        {
            return languages;
        }
        var language = new BabelfishLanguage();
        language.script = Script(culture);
        languages.Add(language);
        return languages;
    }

    // the script subtag of the culture's name (language-Script-REGION), or the one Chinese regions imply
    static string Script(CultureInfo culture)
    {
        string[] parts = culture.Name.Split('-');
        for (int i = 1; i < parts.Length; i++)
        {
            if (parts[i].Length == 4 && char.IsLetter(parts[i][0]))
            {
                return parts[i];
            }
        }
        if (parts[0] == "zh" && parts.Length > 1)
        {
            string region = parts[parts.Length - 1].ToUpperInvariant();
            return region == "TW" || region == "HK" || region == "MO" || region == "CHT" ? "Hant" : "Hans";
        }
        return null;
    }
}
