/*
 * Writes employee records to a tab-indented text file: a Filhuvud header block, then one PStart to
 * PSlut block per employee. Each block is built by reflection over the employee's public
 * properties. It writes one name=value line for every string, DateTime, int or decimal property
 * and ignores other types. A HogiaFieldAttribute on a property replaces the written name. Empty
 * values are left out unless skipEmptyValues is false or the static FieldsToAlwaysInclude list
 * names the property, and the whole text is built in memory and written once in ISO-8859-1.
 */
using TorbeVan.DataConversionHelpers.HogiaHelper.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace TorbeVan.DataConversionHelpers.HogiaHelper
{
    public static class HogiaHelper
    {
        /// <summary>
        /// Shared by every call and matched against C# property names such as Kon, not attribute
        /// names such as Kön; null forces nothing.
        /// </summary>
        public static List<string> FieldsToAlwaysInclude { get; set; }

        public static void WriteEmployeesToFile(string savingFilepath, IEnumerable<HogiaEmployee> employees,
            bool skipEmptyValues = true, string skapadAv = "PAExpHLP", bool alignDateToHeaders = false)
        {
            var headers = "Filhuvud";

            var content = new StringBuilder();

            var tabOption = "\t";

            content.AppendLine(headers);
            // Typ is fixed, and skapadAv only changes the SkapadAv line.
            content.AppendLine($"{tabOption}Typ=\"PAExpHLP\"");
            content.AppendLine($"{tabOption}SkapadAv=\"{skapadAv}\"");
            // Local time, not UTC, and written unquoted between # signs.
            var datetimeNowString = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // With alignDateToHeaders false the DatumTid line starts at column 0, unlike the other
            // header lines.
            string datumtidPrefix = alignDateToHeaders?tabOption:string.Empty;
            content.AppendLine($"{datumtidPrefix}DatumTid=#{datetimeNowString}#");

            foreach (var employee in employees)
            {
                content.AppendLine("PStart");
                content.AppendLine($"{tabOption}Typ=\"Anställda\"");

                var employeeProperties = employee.GetType().GetProperties();

                foreach (var employeeProperty in employeeProperties)
                {
                    var propName = employeeProperty.Name;
                    // Looked up by the C# name before propName may be renamed below.
                    bool alwaysIncludeProp = FieldsToAlwaysInclude != null && FieldsToAlwaysInclude.Contains(employeeProperty.Name);

                    var attributes = employeeProperty.GetCustomAttributes(inherit: true);

                    foreach (var attribute in attributes)
                    {
                        var hogiaFieldAttribute = attribute as HogiaFieldAttribute;
                        if (hogiaFieldAttribute != null)
                        {
                            propName = hogiaFieldAttribute.FieldName;
                        }
                    }

                    // Value types come back boxed, so the casts below unbox them.
                    var employeePropertyValue = employeeProperty.GetValue(employee);

                    if (employeeProperty.PropertyType == typeof(string))
                    {
                        var value = employeePropertyValue as string;
                        // Null and empty strings both count as empty and are written as "" when
                        // kept.
                        if (String.IsNullOrEmpty(value) == true)
                        {
                            if (skipEmptyValues == false || (skipEmptyValues == true && alwaysIncludeProp))
                            {
                                content.AppendLine($"{tabOption}{propName}=\"{value}\"");
                            }
                        }
                        else
                        {
                            content.AppendLine($"{tabOption}{propName}=\"{value}\"");
                        }

                    }
                    if (employeeProperty.PropertyType == typeof(DateTime))
                    {
                        var value = (DateTime)employeePropertyValue;
                        // Only the date part is kept, and it is quoted as well as wrapped in #,
                        // giving Name="#yyyy-MM-dd#".
                        var printedValue = "#" + value.ToString("yyyy-MM-dd") + "#";
                        // default(DateTime) is the unset marker treated as empty.
                        if (value == default(DateTime))
                        {
                            if (skipEmptyValues == false || (skipEmptyValues == true && alwaysIncludeProp))
                            {
                                content.AppendLine($"{tabOption}{propName}=\"{printedValue}\"");
                            }
                        }
                        else
                        {
                            content.AppendLine($"{tabOption}{propName}=\"{printedValue}\"");
                        }
                    }

                    // Ints are written unquoted, and 0 counts as empty, so a real zero is dropped
                    // unless forced or skipping is off.
                    if (employeeProperty.PropertyType == typeof(int))
                    {
                        var value = (int)employeePropertyValue;
                        if (value == 0)
                        {
                            if (skipEmptyValues == false || (skipEmptyValues == true && alwaysIncludeProp && value == 0))
                            {
                                content.AppendLine($"{tabOption}{propName}={value}");
                            }
                        }
                        else
                        {
                            content.AppendLine($"{tabOption}{propName}={value}");
                        }
                    }

                    if (employeeProperty.PropertyType == typeof(decimal))
                    {
                        var value = (decimal)employeePropertyValue;
                        var printedValue = value.ToString();
                        // ToString follows the current culture, and replacing . with , makes 12.5
                        // print as 12,5 either way.
                        printedValue = printedValue.Replace(".", ",");

                        if (value == decimal.Zero)
                        {
                            if (skipEmptyValues == false || (skipEmptyValues == true && alwaysIncludeProp && value == decimal.Zero))
                            {
                                content.AppendLine($"{tabOption}{propName}={printedValue}");
                            }
                        }
                        else
                        {
                            content.AppendLine($"{tabOption}{propName}={printedValue}");
                        }
                    }
                }

                // PSlut closes the block, and the blank line separates employees.
                content.AppendLine("PSlut");
                content.AppendLine("");
            }

            // WriteAllText replaces any existing file at savingFilepath.
            System.IO.File.WriteAllText(savingFilepath, content.ToString(), Encoding.GetEncoding("iso-8859-1"));
        }
    }
}
