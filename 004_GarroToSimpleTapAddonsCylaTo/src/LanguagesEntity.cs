/*
 * Holds one interface language: a numeric id and a culture code that are saved to the registry,
 * plus a native display name and an English name. ToString returns the native name, so list
 * controls show it directly.
 */
namespace GarroTo.SimpleTapAddons.CylaTo
{
    public class LanguagesEntity
    {
        public int langId { get; set; }
        public string langCode { get; set; }

        public string displayName { get; set; }
        public string englishName { get; set; }

        public LanguagesEntity()
        {
            this.langId = 0;
            this.langCode = "";

            this.displayName = "";
            this.englishName = "";
        }
        public LanguagesEntity(int id, string code, string display, string english)
        {
            this.langId = id;
            this.langCode = code;

            this.displayName = display;
            this.englishName = english;
        }

        public override string ToString()
        {
            return this.displayName;
        }

    }
}
