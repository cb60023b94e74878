/*
 * Looks up country records in a fixed, in-memory table by two-letter code, three-letter code, full
 * name or native name. The table is built on the first call to GetCountryByName and then shared by
 * every later call in the process. The public method lowercases and trims its input, then picks a
 * branch by trimmed length, with the special word "all" returning the whole table. CreateCountries
 * fills the list in a fixed order, and callers see entries in that same order. The calling-code
 * arrays are stored with each record but are never searched here.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace TorbeVan.OtherHelpers {
    /// <summary>
    /// Holds only static members, so every caller shares one table and one lock, and no instance
    /// state is involved.
    /// </summary>
    public class CountryHelpers {
        /// <summary>
        /// Stays null until the first lookup, then points at the list that CreateCountries filled;
        /// nothing shown ever clears or replaces it. Every branch of GetCountryByName reads this
        /// field after the lock has been released, which is sound only because the list is complete
        /// before any thread can leave the lock.
        /// </summary>
        private static List<IsoCountry> _countries;
        /// <summary>
        /// Private lock target used only around the one-time build, so no outside code can lock on
        /// the same object and hold up lookups.
        /// </summary>
        private static readonly object _countriesLock = new object();
        /// <summary>
        /// Returns an array, not a single record, because a query is matched against two fields at
        /// once and more than one row could satisfy it; an unmatched query yields an empty array,
        /// never null. Null or empty input also gives an empty array without throwing. For example,
        /// "DE", " de " and "Deutschland" all return the single Germany row, and " ALL " returns
        /// every row.
        /// </summary>
        public static IsoCountry[] GetCountryByName(string name = "") {
            // The table is built before any input is examined. Even a call with an empty name
            // leaves the table populated. The lock keeps other threads out until it is whole.
            lock (_countriesLock) {
                // The null check sits inside the lock, so a second thread that waited on the lock
                // finds the list already set and does not build it a second time.
                if (_countries == null) {
                    // Must stay inside the lock. CreateCountries assigns the field before adding
                    // any rows, so a thread that checked the field outside the lock could see a
                    // non-null but partly filled list.
                    CreateCountries();
                }
            }
            // Covers null and the empty string, so the ToLower and Trim calls below never run on
            // null. Whitespace-only input passes this test and is handled by the length check
            // further down.
            if (string.IsNullOrEmpty(name)) { return new IsoCountry[] { }; }
            // Runs before any length test. "all" is three characters, so without this order it
            // would fall into the three-letter code branch instead of returning the table.
            // Trimming and case folding mean "ALL" and "  all " also match.
            if(name.ToLower().Trim() == "all") {
                // ToArray builds a new array on every call, so a caller that sorts or resizes the
                // result does not change the shared list. The order is the order of insertion in
                // CreateCountries, which is not strictly alphabetical by name.
                return _countries.ToArray();
            }
            // Reached only by input made entirely of whitespace, such as "   ", which trims to
            // length 0. It returns an empty array instead of comparing an empty string against
            // every row.
            if (name.Trim().Length == 0) { return new IsoCountry[] { }; }
            // Length is measured after trimming, so " gb " counts as two characters and returns
            // the United Kingdom row. The native name is compared as well, so a native name of
            // exactly two characters is also found here. For example, "日本" matches Japan and "中国"
            // matches China even though neither is a code.
            if (name.Trim().Length == 2) {
                return _countries.Where((c, i) => {
                    // Both sides are lowercased and trimmed with the same calls, so any culture
                    // effect of ToLower applies to both sides equally. The non-short-circuit |
                    // evaluates both comparisons for every row; for bool operands the result is
                    // the same as with ||.
                    return c.alpha2Code.ToLower().Trim() == name.ToLower().Trim() | c.nativeName.ToLower().Trim() == name.ToLower().Trim();//alpha2 code lookup.
                }).ToArray();
            }
            // A three-character query, such as "usa" or "DEU", is matched only against alpha3Code
            // and nativeName. A name of two or three characters therefore never reaches the
            // full-name comparison below.
            if (name.Trim().Length == 3) {
                return _countries.Where((c, i) => {
                    // As in the two-letter branch, a native name of exactly three characters
                    // matches here as if it were a code. A result could hold several rows if one
                    // row's code equalled another row's native name.
                    return c.alpha3Code.ToLower().Trim() == name.ToLower().Trim() | c.nativeName.ToLower().Trim() == name.ToLower().Trim();//alpha3 code lookup.
                }).ToArray();
            }//else full name lookup.
            // Every query of four or more trimmed characters ends here. Matching nativeName as
            // well lets a shorter common form find a row whose name field is longer. For example,
            // "united kingdom" finds the row whose full name is "United Kingdom of Great Britain
            // and Northern Ireland", and "United States" finds "United States of America".
            return _countries.Where((c, i) => {
                return c.name.ToLower().Trim() == name.ToLower().Trim() | c.nativeName.ToLower().Trim() == name.ToLower().Trim();//full name lookup.
            }).ToArray();
        }
        /// <summary>
        /// Replaces the field with a new list and appends each row in the order written below. It
        /// is called only from inside the lock in GetCountryByName; a call from elsewhere without
        /// that lock would expose a half-built list to concurrent lookups. The arguments are, in
        /// order, the full name, the native name, the two-letter code, the three-letter code and an
        /// array of calling codes.
        /// </summary>
        private static void CreateCountries() {
            // The field is set before any row is added, which is why the null test in
            // GetCountryByName must be done under the same lock as this build.
            _countries = new List<IsoCountry>();
            // The first row added; with "all", results start here because the list keeps insertion
            // order.
            _countries.Add(new IsoCountry("Afghanistan", "افغانستان", "AF", "AFG", new string[] { "93" } ));
            // Shares calling code "358" with Finland; since lookups ignore calling codes, this
            // overlap never affects which rows a query returns.
            _countries.Add(new IsoCountry("Åland Islands", "Åland", "AX", "ALA", new string[] { "358" } ));
            _countries.Add(new IsoCountry("Albania", "Shqipëria", "AL", "ALB", new string[] { "355" } ));
            _countries.Add(new IsoCountry("Algeria", "الجزائر", "DZ", "DZA", new string[] { "213" } ));
            // Calling code "1" is shared by many rows in this table, so the calling-code array
            // does not identify a single country.
            _countries.Add(new IsoCountry("American Samoa", "American Samoa", "AS", "ASM", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Andorra", "Andorra", "AD", "AND", new string[] { "376" } ));
            _countries.Add(new IsoCountry("Angola", "Angola", "AO", "AGO", new string[] { "244" } ));
            _countries.Add(new IsoCountry("Anguilla", "Anguilla", "AI", "AIA", new string[] { "1" } ));
            // Code "672" also appears on Heard Island and McDonald Islands and on Norfolk Island
            // further down.
            _countries.Add(new IsoCountry("Antarctica", "Antarctica", "AQ", "ATA", new string[] { "672" } ));
            _countries.Add(new IsoCountry("Antigua and Barbuda", "Antigua and Barbuda", "AG", "ATG", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Argentina", "Argentina", "AR", "ARG", new string[] { "54" } ));
            _countries.Add(new IsoCountry("Armenia", "Հայաստան", "AM", "ARM", new string[] { "374" } ));
            _countries.Add(new IsoCountry("Aruba", "Aruba", "AW", "ABW", new string[] { "297" } ));
            _countries.Add(new IsoCountry("Australia", "Australia", "AU", "AUS", new string[] { "61" } ));
            _countries.Add(new IsoCountry("Austria", "Österreich", "AT", "AUT", new string[] { "43" } ));
            _countries.Add(new IsoCountry("Azerbaijan", "Azərbaycan", "AZ", "AZE", new string[] { "994" } ));
            _countries.Add(new IsoCountry("Bahamas", "Bahamas", "BS", "BHS", new string[] { "1" } ));
            // The native name begins with an escaped character that is stored as part of the
            // value, so a native-name lookup compares against the full stored string.
            _countries.Add(new IsoCountry("Bahrain", "\u200Fالبحرين", "BH", "BHR", new string[] { "973" } ));
            _countries.Add(new IsoCountry("Bangladesh", "Bangladesh", "BD", "BGD", new string[] { "880" } ));
            _countries.Add(new IsoCountry("Barbados", "Barbados", "BB", "BRB", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Belarus", "Белару́сь", "BY", "BLR", new string[] { "375" } ));
            _countries.Add(new IsoCountry("Belgium", "België", "BE", "BEL", new string[] { "32" } ));
            _countries.Add(new IsoCountry("Belize", "Belize", "BZ", "BLZ", new string[] { "501" } ));
            _countries.Add(new IsoCountry("Benin", "Bénin", "BJ", "BEN", new string[] { "229" } ));
            _countries.Add(new IsoCountry("Bermuda", "Bermuda", "BM", "BMU", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Bhutan", "ʼbrug-yul", "BT", "BTN", new string[] { "975" } ));
            // The full name carries a parenthetical, so "bolivia" matches this row only through
            // its native name in the full-name branch.
            _countries.Add(new IsoCountry("Bolivia (Plurinational State of)", "Bolivia", "BO", "BOL", new string[] { "591" } ));
            _countries.Add(new IsoCountry("Bonaire, Sint Eustatius and Saba", "Bonaire", "BQ", "BES", new string[] { "599" } ));
            _countries.Add(new IsoCountry("Bosnia and Herzegovina", "Bosna i Hercegovina", "BA", "BIH", new string[] { "387" } ));
            _countries.Add(new IsoCountry("Botswana", "Botswana", "BW", "BWA", new string[] { "267" } ));
            _countries.Add(new IsoCountry("Bouvet Island", "Bouvetøya", "BV", "BVT", new string[] { "47" } ));
            _countries.Add(new IsoCountry("Brazil", "Brasil", "BR", "BRA", new string[] { "55" } ));
            _countries.Add(new IsoCountry("British Indian Ocean Territory", "British Indian Ocean Territory", "IO", "IOT", new string[] { "246" } ));
            // This row and the next two are placed out of alphabetical order, so results from
            // "all" are not sorted alphabetically by full name.
            _countries.Add(new IsoCountry("United States Minor Outlying Islands", "United States Minor Outlying Islands", "UM", "UMI", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Virgin Islands (British)", "British Virgin Islands", "VG", "VGB", new string[] { "1" } ));
            // The calling-code string contains a space, unlike the other entries; it is stored as
            // written and not searched by the lookup.
            _countries.Add(new IsoCountry("Virgin Islands (U.S.)", "Virgin Islands of the United States", "VI", "VIR", new string[] { "1 340" } ));
            _countries.Add(new IsoCountry("Brunei Darussalam", "Negara Brunei Darussalam", "BN", "BRN", new string[] { "673" } ));
            _countries.Add(new IsoCountry("Bulgaria", "България", "BG", "BGR", new string[] { "359" } ));
            _countries.Add(new IsoCountry("Burkina Faso", "Burkina Faso", "BF", "BFA", new string[] { "226" } ));
            _countries.Add(new IsoCountry("Burundi", "Burundi", "BI", "BDI", new string[] { "257" } ));
            _countries.Add(new IsoCountry("Cambodia", "Kâmpŭchéa", "KH", "KHM", new string[] { "855" } ));
            _countries.Add(new IsoCountry("Cameroon", "Cameroon", "CM", "CMR", new string[] { "237" } ));
            _countries.Add(new IsoCountry("Canada", "Canada", "CA", "CAN", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Cabo Verde", "Cabo Verde", "CV", "CPV", new string[] { "238" } ));
            _countries.Add(new IsoCountry("Cayman Islands", "Cayman Islands", "KY", "CYM", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Central African Republic", "Ködörösêse tî Bêafrîka", "CF", "CAF", new string[] { "236" } ));
            _countries.Add(new IsoCountry("Chad", "Tchad", "TD", "TCD", new string[] { "235" } ));
            _countries.Add(new IsoCountry("Chile", "Chile", "CL", "CHL", new string[] { "56" } ));
            // A two-character native name, so "中国" is resolved by the two-letter branch in
            // GetCountryByName rather than by the full-name branch.
            _countries.Add(new IsoCountry("China", "中国", "CN", "CHN", new string[] { "86" } ));
            _countries.Add(new IsoCountry("Christmas Island", "Christmas Island", "CX", "CXR", new string[] { "61" } ));
            _countries.Add(new IsoCountry("Cocos (Keeling) Islands", "Cocos (Keeling) Islands", "CC", "CCK", new string[] { "61" } ));
            _countries.Add(new IsoCountry("Colombia", "Colombia", "CO", "COL", new string[] { "57" } ));
            _countries.Add(new IsoCountry("Comoros", "Komori", "KM", "COM", new string[] { "269" } ));
            _countries.Add(new IsoCountry("Congo", "République du Congo", "CG", "COG", new string[] { "242" } ));
            // Its full name and native name both differ from the "Congo" row above, so the query
            // "congo" returns only the row whose full name is exactly "Congo".
            _countries.Add(new IsoCountry("Congo (Democratic Republic of the)", "République démocratique du Congo", "CD", "COD", new string[] { "243" } ));
            _countries.Add(new IsoCountry("Cook Islands", "Cook Islands", "CK", "COK", new string[] { "682" } ));
            _countries.Add(new IsoCountry("Costa Rica", "Costa Rica", "CR", "CRI", new string[] { "506" } ));
            _countries.Add(new IsoCountry("Croatia", "Hrvatska", "HR", "HRV", new string[] { "385" } ));
            _countries.Add(new IsoCountry("Cuba", "Cuba", "CU", "CUB", new string[] { "53" } ));
            _countries.Add(new IsoCountry("Curaçao", "Curaçao", "CW", "CUW", new string[] { "599" } ));
            _countries.Add(new IsoCountry("Cyprus", "Κύπρος", "CY", "CYP", new string[] { "357" } ));
            _countries.Add(new IsoCountry("Czech Republic", "Česká republika", "CZ", "CZE", new string[] { "420" } ));
            _countries.Add(new IsoCountry("Denmark", "Danmark", "DK", "DNK", new string[] { "45" } ));
            _countries.Add(new IsoCountry("Djibouti", "Djibouti", "DJ", "DJI", new string[] { "253" } ));
            _countries.Add(new IsoCountry("Dominica", "Dominica", "DM", "DMA", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Dominican Republic", "República Dominicana", "DO", "DOM", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Ecuador", "Ecuador", "EC", "ECU", new string[] { "593" } ));
            _countries.Add(new IsoCountry("Egypt", "مصر\u200E", "EG", "EGY", new string[] { "20" } ));
            _countries.Add(new IsoCountry("El Salvador", "El Salvador", "SV", "SLV", new string[] { "503" } ));
            _countries.Add(new IsoCountry("Equatorial Guinea", "Guinea Ecuatorial", "GQ", "GNQ", new string[] { "240" } ));
            _countries.Add(new IsoCountry("Eritrea", "ኤርትራ", "ER", "ERI", new string[] { "291" } ));
            _countries.Add(new IsoCountry("Estonia", "Eesti", "EE", "EST", new string[] { "372" } ));
            _countries.Add(new IsoCountry("Ethiopia", "ኢትዮጵያ", "ET", "ETH", new string[] { "251" } ));
            _countries.Add(new IsoCountry("Falkland Islands (Malvinas)", "Falkland Islands", "FK", "FLK", new string[] { "500" } ));
            _countries.Add(new IsoCountry("Faroe Islands", "Føroyar", "FO", "FRO", new string[] { "298" } ));
            _countries.Add(new IsoCountry("Fiji", "Fiji", "FJ", "FJI", new string[] { "679" } ));
            _countries.Add(new IsoCountry("Finland", "Suomi", "FI", "FIN", new string[] { "358" } ));
            _countries.Add(new IsoCountry("France", "France", "FR", "FRA", new string[] { "33" } ));
            _countries.Add(new IsoCountry("French Guiana", "Guyane française", "GF", "GUF", new string[] { "594" } ));
            _countries.Add(new IsoCountry("French Polynesia", "Polynésie française", "PF", "PYF", new string[] { "689" } ));
            // The native name is the longest in the table, but lookups compare whole strings, so
            // only an exact, case-insensitive match finds it through the full-name branch.
            _countries.Add(new IsoCountry("French Southern Territories", "Territoire des Terres australes et antarctiques françaises", "TF", "ATF", new string[] { "262" } ));
            _countries.Add(new IsoCountry("Gabon", "Gabon", "GA", "GAB", new string[] { "241" } ));
            _countries.Add(new IsoCountry("Gambia", "Gambia", "GM", "GMB", new string[] { "220" } ));
            _countries.Add(new IsoCountry("Georgia", "საქართველო", "GE", "GEO", new string[] { "995" } ));
            _countries.Add(new IsoCountry("Germany", "Deutschland", "DE", "DEU", new string[] { "49" } ));
            _countries.Add(new IsoCountry("Ghana", "Ghana", "GH", "GHA", new string[] { "233" } ));
            _countries.Add(new IsoCountry("Gibraltar", "Gibraltar", "GI", "GIB", new string[] { "350" } ));
            _countries.Add(new IsoCountry("Greece", "Ελλάδα", "GR", "GRC", new string[] { "30" } ));
            _countries.Add(new IsoCountry("Greenland", "Kalaallit Nunaat", "GL", "GRL", new string[] { "299" } ));
            _countries.Add(new IsoCountry("Grenada", "Grenada", "GD", "GRD", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Guadeloupe", "Guadeloupe", "GP", "GLP", new string[] { "590" } ));
            _countries.Add(new IsoCountry("Guam", "Guam", "GU", "GUM", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Guatemala", "Guatemala", "GT", "GTM", new string[] { "502" } ));
            _countries.Add(new IsoCountry("Guernsey", "Guernsey", "GG", "GGY", new string[] { "44" } ));
            _countries.Add(new IsoCountry("Guinea", "Guinée", "GN", "GIN", new string[] { "224" } ));
            _countries.Add(new IsoCountry("Guinea-Bissau", "Guiné-Bissau", "GW", "GNB", new string[] { "245" } ));
            _countries.Add(new IsoCountry("Guyana", "Guyana", "GY", "GUY", new string[] { "592" } ));
            _countries.Add(new IsoCountry("Haiti", "Haïti", "HT", "HTI", new string[] { "509" } ));
            _countries.Add(new IsoCountry("Heard Island and McDonald Islands", "Heard Island and McDonald Islands", "HM", "HMD", new string[] { "672" } ));
            _countries.Add(new IsoCountry("Holy See", "Sancta Sedes", "VA", "VAT", new string[] { "379" } ));
            _countries.Add(new IsoCountry("Honduras", "Honduras", "HN", "HND", new string[] { "504" } ));
            // Another two-character native name that is matched in the two-letter branch.
            _countries.Add(new IsoCountry("Hong Kong", "香港", "HK", "HKG", new string[] { "852" } ));
            _countries.Add(new IsoCountry("Hungary", "Magyarország", "HU", "HUN", new string[] { "36" } ));
            _countries.Add(new IsoCountry("Iceland", "Ísland", "IS", "ISL", new string[] { "354" } ));
            _countries.Add(new IsoCountry("India", "भारत", "IN", "IND", new string[] { "91" } ));
            _countries.Add(new IsoCountry("Indonesia", "Indonesia", "ID", "IDN", new string[] { "62" } ));
            // Placed after Indonesia instead of among the other C names, which again shows that
            // insertion order is not alphabetical.
            _countries.Add(new IsoCountry("Côte d'Ivoire", "Côte d'Ivoire", "CI", "CIV", new string[] { "225" } ));
            _countries.Add(new IsoCountry("Iran (Islamic Republic of)", "ایران", "IR", "IRN", new string[] { "98" } ));
            _countries.Add(new IsoCountry("Iraq", "العراق", "IQ", "IRQ", new string[] { "964" } ));
            _countries.Add(new IsoCountry("Ireland", "Éire", "IE", "IRL", new string[] { "353" } ));
            _countries.Add(new IsoCountry("Isle of Man", "Isle of Man", "IM", "IMN", new string[] { "44" } ));
            _countries.Add(new IsoCountry("Israel", "יִשְׂרָאֵל", "IL", "ISR", new string[] { "972" } ));
            _countries.Add(new IsoCountry("Italy", "Italia", "IT", "ITA", new string[] { "39" } ));
            _countries.Add(new IsoCountry("Jamaica", "Jamaica", "JM", "JAM", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Japan", "日本", "JP", "JPN", new string[] { "81" } ));
            _countries.Add(new IsoCountry("Jersey", "Jersey", "JE", "JEY", new string[] { "44" } ));
            _countries.Add(new IsoCountry("Jordan", "الأردن", "JO", "JOR", new string[] { "962" } ));
            // The only row given two calling codes; the array form allows any number of codes per
            // country.
            _countries.Add(new IsoCountry("Kazakhstan", "Қазақстан", "KZ", "KAZ", new string[] { "76", "77" } ));
            _countries.Add(new IsoCountry("Kenya", "Kenya", "KE", "KEN", new string[] { "254" } ));
            _countries.Add(new IsoCountry("Kiribati", "Kiribati", "KI", "KIR", new string[] { "686" } ));
            _countries.Add(new IsoCountry("Kuwait", "الكويت", "KW", "KWT", new string[] { "965" } ));
            _countries.Add(new IsoCountry("Kyrgyzstan", "Кыргызстан", "KG", "KGZ", new string[] { "996" } ));
            _countries.Add(new IsoCountry("Lao People's Democratic Republic", "ສປປລາວ", "LA", "LAO", new string[] { "856" } ));
            _countries.Add(new IsoCountry("Latvia", "Latvija", "LV", "LVA", new string[] { "371" } ));
            _countries.Add(new IsoCountry("Lebanon", "لبنان", "LB", "LBN", new string[] { "961" } ));
            _countries.Add(new IsoCountry("Lesotho", "Lesotho", "LS", "LSO", new string[] { "266" } ));
            _countries.Add(new IsoCountry("Liberia", "Liberia", "LR", "LBR", new string[] { "231" } ));
            _countries.Add(new IsoCountry("Libya", "\u200Fليبيا", "LY", "LBY", new string[] { "218" } ));
            _countries.Add(new IsoCountry("Liechtenstein", "Liechtenstein", "LI", "LIE", new string[] { "423" } ));
            _countries.Add(new IsoCountry("Lithuania", "Lietuva", "LT", "LTU", new string[] { "370" } ));
            _countries.Add(new IsoCountry("Luxembourg", "Luxembourg", "LU", "LUX", new string[] { "352" } ));
            // Another two-character native name that is found through the two-letter branch.
            _countries.Add(new IsoCountry("Macao", "澳門", "MO", "MAC", new string[] { "853" } ));
            _countries.Add(new IsoCountry("Macedonia (the former Yugoslav Republic of)", "Македонија", "MK", "MKD", new string[] { "389" } ));
            _countries.Add(new IsoCountry("Madagascar", "Madagasikara", "MG", "MDG", new string[] { "261" } ));
            _countries.Add(new IsoCountry("Malawi", "Malawi", "MW", "MWI", new string[] { "265" } ));
            _countries.Add(new IsoCountry("Malaysia", "Malaysia", "MY", "MYS", new string[] { "60" } ));
            _countries.Add(new IsoCountry("Maldives", "Maldives", "MV", "MDV", new string[] { "960" } ));
            _countries.Add(new IsoCountry("Mali", "Mali", "ML", "MLI", new string[] { "223" } ));
            _countries.Add(new IsoCountry("Malta", "Malta", "MT", "MLT", new string[] { "356" } ));
            _countries.Add(new IsoCountry("Marshall Islands", "M̧ajeļ", "MH", "MHL", new string[] { "692" } ));
            _countries.Add(new IsoCountry("Martinique", "Martinique", "MQ", "MTQ", new string[] { "596" } ));
            _countries.Add(new IsoCountry("Mauritania", "موريتانيا", "MR", "MRT", new string[] { "222" } ));
            _countries.Add(new IsoCountry("Mauritius", "Maurice", "MU", "MUS", new string[] { "230" } ));
            _countries.Add(new IsoCountry("Mayotte", "Mayotte", "YT", "MYT", new string[] { "262" } ));
            _countries.Add(new IsoCountry("Mexico", "México", "MX", "MEX", new string[] { "52" } ));
            _countries.Add(new IsoCountry("Micronesia (Federated States of)", "Micronesia", "FM", "FSM", new string[] { "691" } ));
            _countries.Add(new IsoCountry("Moldova (Republic of)", "Moldova", "MD", "MDA", new string[] { "373" } ));
            _countries.Add(new IsoCountry("Monaco", "Monaco", "MC", "MCO", new string[] { "377" } ));
            _countries.Add(new IsoCountry("Mongolia", "Монгол улс", "MN", "MNG", new string[] { "976" } ));
            _countries.Add(new IsoCountry("Montenegro", "Црна Гора", "ME", "MNE", new string[] { "382" } ));
            _countries.Add(new IsoCountry("Montserrat", "Montserrat", "MS", "MSR", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Morocco", "المغرب", "MA", "MAR", new string[] { "212" } ));
            _countries.Add(new IsoCountry("Mozambique", "Moçambique", "MZ", "MOZ", new string[] { "258" } ));
            _countries.Add(new IsoCountry("Myanmar", "Myanma", "MM", "MMR", new string[] { "95" } ));
            _countries.Add(new IsoCountry("Namibia", "Namibia", "NA", "NAM", new string[] { "264" } ));
            _countries.Add(new IsoCountry("Nauru", "Nauru", "NR", "NRU", new string[] { "674" } ));
            _countries.Add(new IsoCountry("Nepal", "नेपाल", "NP", "NPL", new string[] { "977" } ));
            _countries.Add(new IsoCountry("Netherlands", "Nederland", "NL", "NLD", new string[] { "31" } ));
            _countries.Add(new IsoCountry("New Caledonia", "Nouvelle-Calédonie", "NC", "NCL", new string[] { "687" } ));
            _countries.Add(new IsoCountry("New Zealand", "New Zealand", "NZ", "NZL", new string[] { "64" } ));
            _countries.Add(new IsoCountry("Nicaragua", "Nicaragua", "NI", "NIC", new string[] { "505" } ));
            _countries.Add(new IsoCountry("Niger", "Niger", "NE", "NER", new string[] { "227" } ));
            _countries.Add(new IsoCountry("Nigeria", "Nigeria", "NG", "NGA", new string[] { "234" } ));
            _countries.Add(new IsoCountry("Niue", "Niuē", "NU", "NIU", new string[] { "683" } ));
            _countries.Add(new IsoCountry("Norfolk Island", "Norfolk Island", "NF", "NFK", new string[] { "672" } ));
            // Listed among the N names although its full name starts with K. Its codes "KP" and
            // "PRK" still find it through the code branches.
            _countries.Add(new IsoCountry("Korea (Democratic People's Republic of)", "북한", "KP", "PRK", new string[] { "850" } ));
            _countries.Add(new IsoCountry("Northern Mariana Islands", "Northern Mariana Islands", "MP", "MNP", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Norway", "Norge", "NO", "NOR", new string[] { "47" } ));
            _countries.Add(new IsoCountry("Oman", "عمان", "OM", "OMN", new string[] { "968" } ));
            _countries.Add(new IsoCountry("Pakistan", "Pakistan", "PK", "PAK", new string[] { "92" } ));
            _countries.Add(new IsoCountry("Palau", "Palau", "PW", "PLW", new string[] { "680" } ));
            _countries.Add(new IsoCountry("Palestine, State of", "فلسطين", "PS", "PSE", new string[] { "970" } ));
            _countries.Add(new IsoCountry("Panama", "Panamá", "PA", "PAN", new string[] { "507" } ));
            _countries.Add(new IsoCountry("Papua New Guinea", "Papua Niugini", "PG", "PNG", new string[] { "675" } ));
            _countries.Add(new IsoCountry("Paraguay", "Paraguay", "PY", "PRY", new string[] { "595" } ));
            _countries.Add(new IsoCountry("Peru", "Perú", "PE", "PER", new string[] { "51" } ));
            _countries.Add(new IsoCountry("Philippines", "Pilipinas", "PH", "PHL", new string[] { "63" } ));
            // Shares calling code "64" with New Zealand; calling codes play no part in the lookup.
            _countries.Add(new IsoCountry("Pitcairn", "Pitcairn Islands", "PN", "PCN", new string[] { "64" } ));
            _countries.Add(new IsoCountry("Poland", "Polska", "PL", "POL", new string[] { "48" } ));
            _countries.Add(new IsoCountry("Portugal", "Portugal", "PT", "PRT", new string[] { "351" } ));
            _countries.Add(new IsoCountry("Puerto Rico", "Puerto Rico", "PR", "PRI", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Qatar", "قطر", "QA", "QAT", new string[] { "974" } ));
            // The codes "XK" and "KOS" are matched like any other pair, so "xk" or "kos" returns
            // this row.
            _countries.Add(new IsoCountry("Republic of Kosovo", "Republika e Kosovës", "XK", "KOS", new string[] { "383" } ));
            // Shares "262" with Mayotte and the French Southern Territories.
            _countries.Add(new IsoCountry("Réunion", "La Réunion", "RE", "REU", new string[] { "262" } ));
            _countries.Add(new IsoCountry("Romania", "România", "RO", "ROU", new string[] { "40" } ));
            // A one-digit calling code; codes are stored as strings of varying length.
            _countries.Add(new IsoCountry("Russian Federation", "Россия", "RU", "RUS", new string[] { "7" } ));
            _countries.Add(new IsoCountry("Rwanda", "Rwanda", "RW", "RWA", new string[] { "250" } ));
            _countries.Add(new IsoCountry("Saint Barthélemy", "Saint-Barthélemy", "BL", "BLM", new string[] { "590" } ));
            _countries.Add(new IsoCountry("Saint Helena, Ascension and Tristan da Cunha", "Saint Helena", "SH", "SHN", new string[] { "290" } ));
            _countries.Add(new IsoCountry("Saint Kitts and Nevis", "Saint Kitts and Nevis", "KN", "KNA", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Saint Lucia", "Saint Lucia", "LC", "LCA", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Saint Martin (French part)", "Saint-Martin", "MF", "MAF", new string[] { "590" } ));
            _countries.Add(new IsoCountry("Saint Pierre and Miquelon", "Saint-Pierre-et-Miquelon", "PM", "SPM", new string[] { "508" } ));
            _countries.Add(new IsoCountry("Saint Vincent and the Grenadines", "Saint Vincent and the Grenadines", "VC", "VCT", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Samoa", "Samoa", "WS", "WSM", new string[] { "685" } ));
            _countries.Add(new IsoCountry("San Marino", "San Marino", "SM", "SMR", new string[] { "378" } ));
            _countries.Add(new IsoCountry("Sao Tome and Principe", "São Tomé e Príncipe", "ST", "STP", new string[] { "239" } ));
            _countries.Add(new IsoCountry("Saudi Arabia", "العربية السعودية", "SA", "SAU", new string[] { "966" } ));
            _countries.Add(new IsoCountry("Senegal", "Sénégal", "SN", "SEN", new string[] { "221" } ));
            _countries.Add(new IsoCountry("Serbia", "Србија", "RS", "SRB", new string[] { "381" } ));
            _countries.Add(new IsoCountry("Seychelles", "Seychelles", "SC", "SYC", new string[] { "248" } ));
            _countries.Add(new IsoCountry("Sierra Leone", "Sierra Leone", "SL", "SLE", new string[] { "232" } ));
            _countries.Add(new IsoCountry("Singapore", "Singapore", "SG", "SGP", new string[] { "65" } ));
            _countries.Add(new IsoCountry("Sint Maarten (Dutch part)", "Sint Maarten", "SX", "SXM", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Slovakia", "Slovensko", "SK", "SVK", new string[] { "421" } ));
            _countries.Add(new IsoCountry("Slovenia", "Slovenija", "SI", "SVN", new string[] { "386" } ));
            _countries.Add(new IsoCountry("Solomon Islands", "Solomon Islands", "SB", "SLB", new string[] { "677" } ));
            _countries.Add(new IsoCountry("Somalia", "Soomaaliya", "SO", "SOM", new string[] { "252" } ));
            _countries.Add(new IsoCountry("South Africa", "South Africa", "ZA", "ZAF", new string[] { "27" } ));
            _countries.Add(new IsoCountry("South Georgia and the South Sandwich Islands", "South Georgia", "GS", "SGS", new string[] { "500" } ));
            // Like the other Korea row, it is placed by a different word than its full name's
            // first letter. The native name has two characters, so "대한민국" has four and is matched
            // in the full-name branch.
            _countries.Add(new IsoCountry("Korea (Republic of)", "대한민국", "KR", "KOR", new string[] { "82" } ));
            _countries.Add(new IsoCountry("South Sudan", "South Sudan", "SS", "SSD", new string[] { "211" } ));
            _countries.Add(new IsoCountry("Spain", "España", "ES", "ESP", new string[] { "34" } ));
            _countries.Add(new IsoCountry("Sri Lanka", "śrī laṃkāva", "LK", "LKA", new string[] { "94" } ));
            _countries.Add(new IsoCountry("Sudan", "السودان", "SD", "SDN", new string[] { "249" } ));
            _countries.Add(new IsoCountry("Suriname", "Suriname", "SR", "SUR", new string[] { "597" } ));
            _countries.Add(new IsoCountry("Svalbard and Jan Mayen", "Svalbard og Jan Mayen", "SJ", "SJM", new string[] { "47" } ));
            // Its full name and native name are identical, so either comparison in the full-name
            // branch finds it.
            _countries.Add(new IsoCountry("Swaziland", "Swaziland", "SZ", "SWZ", new string[] { "268" } ));
            _countries.Add(new IsoCountry("Sweden", "Sverige", "SE", "SWE", new string[] { "46" } ));
            _countries.Add(new IsoCountry("Switzerland", "Schweiz", "CH", "CHE", new string[] { "41" } ));
            _countries.Add(new IsoCountry("Syrian Arab Republic", "سوريا", "SY", "SYR", new string[] { "963" } ));
            // A two-character native name, so it is matched in the two-letter branch.
            _countries.Add(new IsoCountry("Taiwan", "臺灣", "TW", "TWN", new string[] { "886" } ));
            _countries.Add(new IsoCountry("Tajikistan", "Тоҷикистон", "TJ", "TJK", new string[] { "992" } ));
            _countries.Add(new IsoCountry("Tanzania, United Republic of", "Tanzania", "TZ", "TZA", new string[] { "255" } ));
            _countries.Add(new IsoCountry("Thailand", "ประเทศไทย", "TH", "THA", new string[] { "66" } ));
            _countries.Add(new IsoCountry("Timor-Leste", "Timor-Leste", "TL", "TLS", new string[] { "670" } ));
            _countries.Add(new IsoCountry("Togo", "Togo", "TG", "TGO", new string[] { "228" } ));
            _countries.Add(new IsoCountry("Tokelau", "Tokelau", "TK", "TKL", new string[] { "690" } ));
            _countries.Add(new IsoCountry("Tonga", "Tonga", "TO", "TON", new string[] { "676" } ));
            _countries.Add(new IsoCountry("Trinidad and Tobago", "Trinidad and Tobago", "TT", "TTO", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Tunisia", "تونس", "TN", "TUN", new string[] { "216" } ));
            _countries.Add(new IsoCountry("Turkey", "Türkiye", "TR", "TUR", new string[] { "90" } ));
            _countries.Add(new IsoCountry("Turkmenistan", "Türkmenistan", "TM", "TKM", new string[] { "993" } ));
            _countries.Add(new IsoCountry("Turks and Caicos Islands", "Turks and Caicos Islands", "TC", "TCA", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Tuvalu", "Tuvalu", "TV", "TUV", new string[] { "688" } ));
            _countries.Add(new IsoCountry("Uganda", "Uganda", "UG", "UGA", new string[] { "256" } ));
            _countries.Add(new IsoCountry("Ukraine", "Україна", "UA", "UKR", new string[] { "380" } ));
            _countries.Add(new IsoCountry("United Arab Emirates", "دولة الإمارات العربية المتحدة", "AE", "ARE", new string[] { "971" } ));
            // The shorter native name gives this row a second full-text key, so "United Kingdom"
            // finds it as well as "gb" and "gbr".
            _countries.Add(new IsoCountry("United Kingdom of Great Britain and Northern Ireland", "United Kingdom", "GB", "GBR", new string[] { "44" } ));
            // The native name "United States" is what lets that common form match, since the full
            // name is longer.
            _countries.Add(new IsoCountry("United States of America", "United States", "US", "USA", new string[] { "1" } ));
            _countries.Add(new IsoCountry("Uruguay", "Uruguay", "UY", "URY", new string[] { "598" } ));
            _countries.Add(new IsoCountry("Uzbekistan", "O‘zbekiston", "UZ", "UZB", new string[] { "998" } ));
            _countries.Add(new IsoCountry("Vanuatu", "Vanuatu", "VU", "VUT", new string[] { "678" } ));
            _countries.Add(new IsoCountry("Venezuela (Bolivarian Republic of)", "Venezuela", "VE", "VEN", new string[] { "58" } ));
            _countries.Add(new IsoCountry("Viet Nam", "Việt Nam", "VN", "VNM", new string[] { "84" } ));
            _countries.Add(new IsoCountry("Wallis and Futuna", "Wallis et Futuna", "WF", "WLF", new string[] { "681" } ));
            // Shares "212" with Morocco; a query by calling code is not supported, so the overlap
            // does not merge the two rows.
            _countries.Add(new IsoCountry("Western Sahara", "الصحراء الغربية", "EH", "ESH", new string[] { "212" } ));
            _countries.Add(new IsoCountry("Yemen", "اليَمَن", "YE", "YEM", new string[] { "967" } ));
            _countries.Add(new IsoCountry("Zambia", "Zambia", "ZM", "ZMB", new string[] { "260" } ));
            // The last row; with "all" it is the final element of the returned array.
            _countries.Add(new IsoCountry("Zimbabwe", "Zimbabwe", "ZW", "ZWE", new string[] { "263" } ));
        }
    }
}
