using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace iikoServiceControl.Models
{
    /// <summary>
    /// Reads key/value lines from iiko server config files and rewrites single values in place.
    /// </summary>
    class ScanFoldersAndParsing
    {
        public static List<Params> ListRestoProperties = new List<Params>();
        public static List<Params> ListTXT2 = new List<Params>();
        public static List<Params> ListUpdatesIni = new List<Params>();
        public static List<Params> ListServerXml = new List<Params>();
        /// <summary>
        /// Sample calls with fixed install paths.
        /// </summary>
        private static void ExampleQueryOfParsing()
        {
            ParsingParams(@"C:\Program Files\iiko\iikoRMS\Server\config\resto.properties", 0, '=', ListRestoProperties);
            ParsingParams(@"C:\Program Files\iiko\iikoRMS\Server\data\LicenseText.txt", 5, ':', ListTXT2);
            ParsingParams(@"C:\Program Files\iiko\iikoRMS\Server\exploded\update\updates.ini", 0, '=', ListUpdatesIni);
            ParsingParams(@"C:\Program Files\iiko\iikoRMS\Server\Tomcat9\conf\server.xml", 0, '=', ListServerXml);
            EditParams(@"C:\Program Files\iiko\iikoRMS\Server\Tomcat9\conf\server.xml", "<Connector port", "\"8080\"", ListServerXml);
        }

        /// <summary>
        /// Each line containing splitSymbol is split at its first occurrence, and lines without it
        /// are skipped. countOfLinesRead 0 reads all; 5 stops after the fifth matching line.
        /// </summary>
        private static void ParsingParams(string path , int countOfLinesRead, char splitSymbol, List<Params> ParamsList)
        {
            if (ParamsList == null)
            {
                ParamsList = new List<Params>();
            }
            else
            {
                ParamsList.Clear();
            }
            string[] txtLines = File.ReadAllLines(path);
            int countLine = 1;
            //parsing the file   
            foreach (string line in txtLines)
            {

                if (line.Contains(splitSymbol))
                {
                    string[] strokaParams = line.Split(new[] { splitSymbol }, 2);
                    //Значение в кавычках (атрибут XML) - до закрывающей кавычки, иначе до конца строки
                    int quoteEnd = strokaParams[1].StartsWith("\"") ? strokaParams[1].IndexOf('"', 1) : -1;
                    // For example, `<Connector port="8080" protocol="HTTP/1.1"` gives name
                    // "<Connector port" with its leading spaces and value "\"8080\"".
                    Params lineParams = new Params
                    {
                        paramsName = strokaParams[0],
                        value = quoteEnd > 0 ? strokaParams[1].Substring(0, quoteEnd + 1) : strokaParams[1]
                    };
                    ParamsList.Add(lineParams);
                    if (countOfLinesRead != 0)
                    {
                        if (countLine == countOfLinesRead)
                        {
                            break;
                        }
                        else
                        {
                            countLine += 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first entry whose name contains param and replaces every exact "name=value"
        /// text in the file. It throws if no entry matches. The cached entry is updated afterwards.
        /// </summary>
        private static void EditParams(string path, string param, string newValue, List<Params> ParamsList)
        {
            string fileText = string.Empty;
            using (StreamReader sr = File.OpenText(path))
            {
                fileText = sr.ReadToEnd();
            }

            //This the string with your value to replace
            Params replacedParams = ParamsList.Find(x => x.paramsName.Contains(param));

            fileText = fileText.Replace(replacedParams.paramsName + "=" + replacedParams.value, (replacedParams.paramsName + "=" + newValue));

            // This constructor overwrites the whole file.
            using (StreamWriter sw = new StreamWriter(path))
            {
                sw.Write(fileText);
            }

            replacedParams.value = newValue;
        }

       
    }

    class Params
    {
        public string paramsName { get; set; }
        public string value { get; set; }
    }

}
