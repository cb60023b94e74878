/*
 * Holds one country's name, native name and two- and three-letter codes. The constructor stores
 * the name and codes in the public fields.
 */
namespace TorbeVan.OtherHelpers
{
    /// <summary>
    /// One entry of the table that CountryHelpers searches.
    /// </summary>
    public class IsoCountry
    {
        public string name;
        public string nativeName;
        public string alpha2Code;
        public string alpha3Code;

        public IsoCountry(string name, string nativeName, string alpha2Code, string alpha3Code, string[] diallingCodes)
        {
            this.name = name;
            this.nativeName = nativeName;
            this.alpha2Code = alpha2Code;
            this.alpha3Code = alpha3Code;
        }
    }
}
