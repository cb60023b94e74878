/*
 * Holds one employee's data for the Hogia export writer, which reads each public property by
 * reflection and writes it as a name=value line. Property names are written as they stand unless a
 * HogiaField attribute gives the output name, as Kon becomes Kön. Only string, DateTime, int and
 * decimal properties are written. Values left at their defaults (null, default DateTime, 0) are
 * skipped unless skipping is off or the property is forced.
 */
using System;

namespace TorbeVan.DataConversionHelpers.HogiaHelper.Models
{
    /// <summary>
    /// A fresh instance has every value at its default, so by default it writes an empty block
    /// except for forced fields.
    /// </summary>
    public class HogiaEmployee
    {
        public String AnstNr { get; set; }
        /// <summary>
        /// Despite the name only the date is written, and the time of day is dropped.
        /// </summary>
        public DateTime HistorikDatumTid { get; set; }
        public String Namn { get; set; }
        public String Personnummer { get; set; }
        public String Utdelningsadress { get; set; }
        public String Postnummer { get; set; }
        public String Postadress { get; set; }
        public String Telefonnummer_2 { get; set; }
        public String E_mail { get; set; }
        /// <summary>
        /// To force this field, list "Kon" in FieldsToAlwaysInclude, because the attribute name
        /// "Kön" will not match.
        /// </summary>
        [HogiaField("Kön")]
        public String Kon { get; set; }
        
        /// <summary>
        /// The fifteen personal fields are decimals written with a comma separator, so 3.75 becomes
        /// 3,75, and zero counts as empty.
        /// </summary>
        [HogiaField("Personligt_lönefält_1")]
        public decimal Personligt_lonefalt_1 { get; set; }
        [HogiaField("Personligt_lönefält_2")]
        public decimal Personligt_lonefalt_2 { get; set; }
        [HogiaField("Personligt_lönefält_3")]
        public decimal Personligt_lonefalt_3 { get; set; }
        [HogiaField("Personligt_lönefält_4")]
        public decimal Personligt_lonefalt_4 { get; set; }
        [HogiaField("Personligt_lönefält_5")]
        public decimal Personligt_lonefalt_5 { get; set; }
        [HogiaField("Personligt_lönefält_6")]
        public decimal Personligt_lonefalt_6 { get; set; }
        [HogiaField("Personligt_lönefält_7")]
        public decimal Personligt_lonefalt_7 { get; set; }
        [HogiaField("Personligt_lönefält_8")]
        public decimal Personligt_lonefalt_8 { get; set; }
        [HogiaField("Personligt_lönefält_9")]
        public decimal Personligt_lonefalt_9 { get; set; }
        [HogiaField("Personligt_lönefält_10")]
        public decimal Personligt_lonefalt_10 { get; set; }
        [HogiaField("Personligt_lönefält_11")]
        public decimal Personligt_lonefalt_11 { get; set; }
        [HogiaField("Personligt_lönefält_12")]
        public decimal Personligt_lonefalt_12 { get; set; }
        [HogiaField("Personligt_lönefält_13")]
        public decimal Personligt_lonefalt_13 { get; set; }
        [HogiaField("Personligt_lönefält_14")]
        public decimal Personligt_lonefalt_14 { get; set; }
        [HogiaField("Personligt_lönefält_15")]
        public decimal Personligt_lonefalt_15 { get; set; }

        public String Urvalskategori { get; set; }
        public String Urvalskategori2 { get; set; }
        /// <summary>
        /// Written unquoted, and 0 is treated as unset.
        /// </summary>
        public int Arbetsplatsnummer { get; set; }

        [HogiaField("Arbetsställenummer")]
        public String Arbetsstallenummer { get; set; }

        public String Resultatenhet_1 { get; set; }

        /// <summary>
        /// A default DateTime here is omitted, as for Avgangsdatum below.
        /// </summary>
        [HogiaField("Anställningsdatum")]
        public DateTime Anstallningsdatum { get; set; }

        [HogiaField("Avgångsdatum")]
        public DateTime Avgangsdatum { get; set; }
        public String KUSpecNr { get; set; }
        /// <summary>
        /// Int fields like this one are written bare, not in quotes like the string fields.
        /// </summary>
        public int Kontrolluppgift { get; set; }

        [HogiaField("Utbetalningssätt")]
        public int Utbetalningssatt { get; set; }
        public String Yrkeskod { get; set; }
        public int Kod_semester { get; set; }
        public String AMF { get; set; }
        [HogiaField("Löneform")]
        public int Loneform { get; set; }
        public String Befattning { get; set; }
        public String CFARnummer { get; set; }
        public int SekelPersnr { get; set; }

        [HogiaField("Anställningsform")]
        public String Anstallningsform { get; set; }

        [HogiaField("Avtalsområde")]
        public String Avtalsomrade { get; set; }

        [HogiaField("Engångsskatt")]
        public int Engangsskatt { get; set; }
        public String Alecta_ITP_Avdelning { get; set; }
        public String Alecta_ITP2ToITP1 { get; set; }
        public String co_adress { get; set; }
        public String Land { get; set; }
        public String Telefonnummer { get; set; }
        /// <summary>
        /// A string, so it is written quoted exactly as given, with no comma conversion unlike the
        /// decimal fields.
        /// </summary>
        public String Arbetstid_vecka { get; set; }

        [HogiaField("Kostnadsbärare")]
        public String Kostnadsbarare { get; set; }
        public String Arbetstidart { get; set; }
        public String Fackkategori { get; set; }

        [HogiaField("Semesterrätt")]
        public String Semesterratt { get; set; }
        public String LonespecViaEpost { get; set; }
        public String KUViaEpost { get; set; }
        public String Fritt_PA_1 { get; set; }
        public String Fritt_PA_2 { get; set; }
        /// <summary>
        /// Last property, and like the other strings it is written quoted when non-empty.
        /// </summary>
        public String Bankkontonummer { get; set; }
    }
}
