using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using NDesk.Options;
using UnityEngine;
using System.Diagnostics;
using ColossalFramework.IO;
using ICSharpCode.SharpZipLib.Zip;
using Debug = UnityEngine.Debug;

namespace ColossalFramework.Globalization
{
    public static class LocaleImporter
    {
        private class LocaleItem
        {
            public bool isComposite;
            public int type;
            public string category;
            public string file;

            public string[] strings;
            public Dictionary<int, string[]> arrayStrings;
            public Dictionary<string, string[]> dictStrings;
            public Dictionary<string, Dictionary<int, string[]>> dictArrayStrings;
        }

        [Flags]
        private enum ErrorType
        {
            None = 0,
            MissingID = 1 << 1,
            FormatSyntaxError = 1 << 2,
            FormatCountMismatch = 1 << 3,
        }

        private const string kDefaultLanguage = "en";

        private static readonly string[] kSupportedExtensions = { ".xml", ".ods", ".txt" };
        private static readonly string kGeneratedExt = ".cs";
        private static readonly string kGeneratedPath = PathUtils.MakePath("Scripts/Locale/Generated/");
        private static readonly string kGeneratedAssets = Path.Combine("Assets", kGeneratedPath);

        private static string[,] kOdsNamespaces =
        {
            { "table", "urn:oasis:names:tc:opendocument:xmlns:table:1.0" },
            { "office", "urn:oasis:names:tc:opendocument:xmlns:office:1.0" },
            { "style", "urn:oasis:names:tc:opendocument:xmlns:style:1.0" },
            { "text", "urn:oasis:names:tc:opendocument:xmlns:text:1.0" },
            { "draw", "urn:oasis:names:tc:opendocument:xmlns:drawing:1.0" },
            { "fo", "urn:oasis:names:tc:opendocument:xmlns:xsl-fo-compatible:1.0" },
            { "dc", "http://purl.org/dc/elements/1.1/" },
            { "meta", "urn:oasis:names:tc:opendocument:xmlns:meta:1.0" },
            { "number", "urn:oasis:names:tc:opendocument:xmlns:datastyle:1.0" },
            { "presentation", "urn:oasis:names:tc:opendocument:xmlns:presentation:1.0" },
            { "svg", "urn:oasis:names:tc:opendocument:xmlns:svg-compatible:1.0" },
            { "chart", "urn:oasis:names:tc:opendocument:xmlns:chart:1.0" },
            { "dr3d", "urn:oasis:names:tc:opendocument:xmlns:dr3d:1.0" },
            { "math", "http://www.w3.org/1998/Math/MathML" },
            { "form", "urn:oasis:names:tc:opendocument:xmlns:form:1.0" },
            { "script", "urn:oasis:names:tc:opendocument:xmlns:script:1.0" },
            { "ooo", "http://openoffice.org/2004/office" },
            { "ooow", "http://openoffice.org/2004/writer" },
            { "oooc", "http://openoffice.org/2004/calc" },
            { "dom", "http://www.w3.org/2001/xml-events" },
            { "xforms", "http://www.w3.org/2002/xforms" },
            { "xsd", "http://www.w3.org/2001/XMLSchema" },
            { "xsi", "http://www.w3.org/2001/XMLSchema-instance" },
            { "rpt", "http://openoffice.org/2005/report" },
            { "of", "urn:oasis:names:tc:opendocument:xmlns:of:1.2" },
            { "rdfa", "http://docs.oasis-open.org/opendocument/meta/rdfa#" },
            { "config", "urn:oasis:names:tc:opendocument:xmlns:config:1.0" }
        };

        private static readonly Regex patternType0 = new Regex(@"^[A-Z][A-Z0-9_]*$", RegexOptions.IgnoreCase);
        private static readonly Regex patternType1 = new Regex(@"^[A-Z][A-Z0-9_]*:[0-9]+$", RegexOptions.IgnoreCase);
        private static readonly Regex patternType2 = new Regex(@"^[A-Z][A-Z0-9_]*[[][-a-zA-Z0-9+/*._ ]+[]]+$", RegexOptions.IgnoreCase);
        private static readonly Regex patternType3 = new Regex(@"^[A-Z][A-Z0-9_]*[[][-a-zA-Z0-9+/*._ ]+[]]:[0-9]+$", RegexOptions.IgnoreCase);

        private static readonly string kTestExclude = "_test-compiler";

        public static string localeIDPath
        {
            get
            {
                return Path.Combine(kGeneratedAssets, "LocaleID" + kGeneratedExt);
            }
        }

        public static bool IsLocaleAsset(string asset)
        {
            if (kTestExclude != null)
            {
                string fileName = Path.GetFileNameWithoutExtension(asset);
                if (fileName.EndsWith(kTestExclude))
                {
                    return false;
                }
            }

            bool isFileSupported = false;
            for (int i = 0; i < kSupportedExtensions.Length; i++)
            {
                if (Path.GetExtension(asset) == kSupportedExtensions[i])
                {
                    isFileSupported = true;
                    break;
                }
            }

            return isFileSupported;
        }

        private static int CountWords(string str)
        {
            char[] delimiters = { '.', '?', '!', ' ', ';', ':', ',' };
            return str.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries).Length;
        }

        private static string Spacing(string str, int exp, int max)
        {
            string ret = string.Empty;

            int padding = Mathf.Max(0, exp + max - str.Length);

            for (int i = 0; i < padding; i++)
            {
                ret += " ";
            }

            return ret;
        }

        private static void AddCell(string assetName, string id, string value, string categoryName, string languageName, int languageIndex, Dictionary<string, LocaleItem> items, Dictionary<string, int> languages, Dictionary<string, int> categories, ref int numType0, ref int numType1, ref int numType2, ref int numType3, ref int emptyIds, ref int emptyIdsWithNoValue)
        {
            if (id != null && id != "")
            {
                if (string.IsNullOrEmpty(value))
                {
                    value = string.Empty;
                    Debug.LogWarning("ID (" + id + ") in " + assetName + " has no value assigned. Is this intended?");
                }

                string originalId = id;

                int type = 0;
                string key = null;
                int index = 0;
                int keyStartPos, keyEndPos;
                int indexStartPos;

                if (patternType0.IsMatch(id))
                {
                    type = 0;
                }
                else if (patternType3.IsMatch(id))
                {
                    type = 3;

                    keyStartPos = id.IndexOf('[');
                    keyEndPos = id.IndexOf(']');
                    indexStartPos = id.IndexOf(':');
                    key = id.Substring(keyStartPos + 1, keyEndPos - keyStartPos - 1);
                    var indexValue = id.Substring(indexStartPos + 1);
                    id = id.Substring(0, keyStartPos);

                    if (!int.TryParse(indexValue, out index))
                    {
                        Debug.LogError("Invalid ID (" + originalId + ") in " + assetName);
                        return;
                    }
                }
                else if (patternType1.IsMatch(id))
                {
                    type = 1;

                    indexStartPos = id.IndexOf(':');
                    key = id.Substring(indexStartPos + 1);
                    id = id.Substring(0, indexStartPos);

                    if (!int.TryParse(key, out index))
                    {
                        Debug.LogError("Invalid ID (" + originalId + ") in " + assetName);
                        return;
                    }
                }
                else if (patternType2.IsMatch(id))
                {
                    type = 2;

                    keyStartPos = id.IndexOf('[');
                    keyEndPos = id.IndexOf(']');
                    key = id.Substring(keyStartPos + 1, keyEndPos - keyStartPos - 1);
                    id = id.Substring(0, keyStartPos);
                }
                else
                {
                    Debug.LogError("Invalid ID (" + originalId + ") in " + assetName);
                    return;
                }

                LocaleItem item;

                if (items.TryGetValue(id, out item))
                {
                    if (item.type != type)
                    {
                        Debug.LogError("Type mismatch with ID (" + originalId + ") in " + assetName);
                        return;
                    }
                }
                else
                {
                    item = new LocaleItem();
                    item.type = type;

                    if (type == 0)
                    {
                        numType0++;
                        item.isComposite = false;
                        item.strings = new string[languages.Count];
                    }
                    else if (type == 1)
                    {
                        numType1++;
                        item.isComposite = true;
                        item.arrayStrings = new Dictionary<int, string[]>();
                    }
                    else if (type == 2)
                    {
                        numType2++;
                        item.isComposite = true;
                        item.dictStrings = new Dictionary<string, string[]>();
                    }
                    else if (type == 3)
                    {
                        numType3++;
                        item.isComposite = true;
                        item.dictArrayStrings = new Dictionary<string, Dictionary<int, string[]>>();
                    }

                    items.Add(id, item);
                }

                if (languageIndex == 0)
                {
                    item.category = categoryName;
                    item.file = Path.GetFileNameWithoutExtension(assetName);
                }

                if (type == 0)
                {
                    if (item.strings[languageIndex] != null)
                    {
                        Debug.LogError("Duplicate ID (" + originalId + ") in " + assetName);
                        return;
                    }

                    item.strings[languageIndex] = value;
                }
                else if (type == 1)
                {
                    string[] strings;

                    if (!item.arrayStrings.TryGetValue(index, out strings))
                    {
                        strings = new string[languages.Count];
                        item.arrayStrings.Add(index, strings);
                    }

                    if (strings[languageIndex] != null)
                    {
                        Debug.LogError("Duplicate ID (" + originalId + ") in " + assetName);
                        return;
                    }

                    strings[languageIndex] = value;
                }
                else if (type == 2)
                {
                    string[] strings;

                    if (!item.dictStrings.TryGetValue(key, out strings))
                    {
                        strings = new string[languages.Count];
                        item.dictStrings.Add(key, strings);
                    }

                    if (strings[languageIndex] != null)
                    {
                        Debug.LogError("Duplicate ID (" + originalId + ") in " + assetName);
                        return;
                    }

                    strings[languageIndex] = value;
                }
                else if (type == 3)
                {
                    Dictionary<int, string[]> strings;
                    if (!item.dictArrayStrings.TryGetValue(key, out strings))
                    {
                        strings = new Dictionary<int, string[]>();
                        item.dictArrayStrings.Add(key, strings);
                    }

                    string[] stringValues;
                    if (!strings.TryGetValue(index, out stringValues))
                    {
                        stringValues = new string[languages.Count];
                        strings.Add(index, stringValues);
                    }

                    if (stringValues[languageIndex] != null)
                    {
                        Debug.LogError("Duplicate ID (" + originalId + ") in " + assetName);
                        return;
                    }

                    stringValues[languageIndex] = value;
                }
            }
            else
            {
                if (value == null || value == "")
                {
                    emptyIdsWithNoValue++;
                }
                else
                {
                    emptyIds++;
                }
            }
        }

        private static void ReadExcelXML(string assetName, Dictionary<string, LocaleItem> items, Dictionary<string, int> languages, Dictionary<string, int> categories, ref int numType0, ref int numType1, ref int numType2, ref int numType3, ref int emptyIds, ref int emptyIdsWithNoValue)
        {
            var languageName = Path.GetFileName(assetName).Substring(0, 2);
            var languageIndex = languages[languageName];

            string s = File.ReadAllText(assetName);
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(s);

            foreach (XmlNode workbookNode in doc.ChildNodes)
            {
                if (workbookNode.LocalName == "Workbook")
                {
                    foreach (XmlNode worksheetNode in workbookNode.ChildNodes)
                    {
                        if (worksheetNode.LocalName == "Worksheet")
                        {
                            var attributes = worksheetNode.Attributes;
                            var worksheetAttribute = attributes.GetNamedItem("ss:Name");
                            string categoryName = "";
                            if (worksheetAttribute != null)
                            {
                                categoryName = worksheetAttribute.InnerText;
                            }

                            if (languageIndex == 0 && !categories.ContainsKey(categoryName))
                            {
                                categories.Add(categoryName, categories.Count);
                            }

                            foreach (XmlNode tableNode in worksheetNode.ChildNodes)
                            {
                                if (tableNode.LocalName == "Table")
                                {
                                    foreach (XmlNode rowNode in tableNode.ChildNodes)
                                    {
                                        if (rowNode.LocalName == "Row")
                                        {
                                            var cellIndex = 0;
                                            string identifier = null;
                                            string value = null;

                                            foreach (XmlNode cellNode in rowNode.ChildNodes)
                                            {
                                                if (cellNode.LocalName == "Cell")
                                                {
                                                    if (cellIndex == 0)
                                                    {
                                                        identifier = cellNode.InnerText.Trim();
                                                    }
                                                    else if (cellIndex == 1)
                                                    {
                                                        value = cellNode.InnerText;
                                                    }

                                                    cellIndex++;
                                                }
                                            }
                                            AddCell(assetName, identifier, value, categoryName, languageName, languageIndex, items, languages, categories, ref numType0, ref numType1, ref numType2, ref numType3, ref emptyIds, ref emptyIdsWithNoValue);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private static XmlNamespaceManager InitializeXmlNamespaceManager(XmlDocument xmlDocument)
        {
            var ret = new XmlNamespaceManager(xmlDocument.NameTable);
            for (var i = 0; i < kOdsNamespaces.GetLength(0); i++)
            {
                ret.AddNamespace(kOdsNamespaces[i, 0], kOdsNamespaces[i, 1]);
            }
            return ret;
        }

        private static XmlNodeList GetTableNodes(XmlDocument xmlDoc, XmlNamespaceManager nmsManager)
        {
            return xmlDoc.SelectNodes("/office:document-content/office:body/office:spreadsheet/table:table", nmsManager);
        }

        private static string ReadCellValue(XmlNode cell, XmlNamespaceManager nmsManager, bool trim)
        {
            var officeValue = cell.Attributes["office:value"];
            if (officeValue == null)
            {
                if (string.IsNullOrEmpty(cell.InnerText))
                {
                    return null;
                }
                var paragraphs = cell.SelectNodes("text:p", nmsManager);
                if (paragraphs.Count == 0)
                {
                    return null;
                }
                else if (paragraphs.Count == 1)
                {
                    if (trim)
                    {
                        return cell.InnerText.Trim();
                    }
                    else
                    {
                        return cell.InnerText;
                    }
                }
                else
                {
                    string text = "";
                    foreach (XmlNode paragraph in paragraphs)
                    {
                        text += paragraph.InnerText;
                        text += "\n";
                    }
                    if (trim)
                    {
                        return text.Trim();
                    }
                    else
                    {
                        return text;
                    }
                }
            }
            else
            {
                if (trim)
                {
                    return officeValue.Value.Trim();
                }
                else
                {
                    return officeValue.Value;
                }
            }
        }

        private static void ReadTXTFile(string assetName, Dictionary<string, LocaleItem> items, Dictionary<string, int> languages, Dictionary<string, int> categories, ref int numType0, ref int numType1, ref int numType2, ref int numType3)
        {
            const string KEY = "INTERNAL__Credits";
            
            var languageName = Path.GetFileName(assetName).Substring(0, 2);
            var languageIndex = languages[languageName];

            if (languageIndex == 0 && !categories.ContainsKey(KEY))
            {
                categories.Add(KEY, categories.Count);
            }

            string text = File.ReadAllText(assetName);

            // we put the text in the attribution ID with the name from file's name
            var categoryNameId = Path.GetFileNameWithoutExtension(assetName);
            var dashIndex = categoryNameId.LastIndexOf("-");
            if (dashIndex != -1)
            {
                categoryNameId = categoryNameId.Substring(dashIndex + 1).ToUpper();
                var dummy = 0;
                AddCell(assetName, "GAME_" + categoryNameId, text, KEY, languageName, languageIndex, items, languages, categories, ref numType0, ref numType1, ref numType2, ref numType3, ref dummy, ref dummy);
            }
        }

        private static void ReadODSFile(string assetName, Dictionary<string, LocaleItem> items, Dictionary<string, int> languages, Dictionary<string, int> categories, ref int numType0, ref int numType1, ref int numType2, ref int numType3, ref int emptyIds, ref int emptyIdsWithNoValue)
        {
            var languageName = Path.GetFileName(assetName).Substring(0, 2);
            var languageIndex = languages[languageName];
            ZipFile zf = null;

            try
            {
                using (FileStream fs = File.Open(assetName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    zf = new ZipFile(fs);
                    var entryId = zf.FindEntry("content.xml", false);
                    var zipStream = zf.GetInputStream(entryId);
                    var doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(zipStream);
                    
                    var nmsManager = InitializeXmlNamespaceManager(doc);

                    foreach (XmlNode tableNode in GetTableNodes(doc, nmsManager))
                    {
                        var attributes = tableNode.Attributes;
                        var worksheetAttribute = attributes.GetNamedItem("table:name");
                        string categoryName = "";
                        if (worksheetAttribute != null)
                        {
                            categoryName = worksheetAttribute.InnerText;
                        }
                        if (languageIndex == 0 && !categories.ContainsKey(categoryName))
                        {
                            categories.Add(categoryName, categories.Count);
                        }

                        var emptyIdNoValueCount = 0;
                        var emptyIdCount = 0;

                        var rows = tableNode.SelectNodes("table:table-row", nmsManager);
                        foreach (XmlNode rowNode in rows)
                        {
                            var attribute = rowNode.Attributes["table:number-rows-repeated"];
                            if (attribute == null || int.Parse(attribute.Value) == 1)
                            {
                                var cells = rowNode.SelectNodes("table:table-cell", nmsManager);
                                string identifier = null;
                                string value = null;
                                if (cells.Count > 0)
                                {
                                    var keyCell = cells[0];
                                    identifier = ReadCellValue(keyCell, nmsManager, true);

                                    var keyCellAttribute = keyCell.Attributes["table:number-columns-repeated"];
                                    bool mergedValueCell = keyCellAttribute != null ? int.Parse(keyCellAttribute.Value) > 1 : false;
                                    if (mergedValueCell)
                                    {
                                        value = ReadCellValue(keyCell, nmsManager, false);
                                    }
                                    else if (cells.Count > 1)
                                    {
                                        value = ReadCellValue(cells[1], nmsManager, false);
                                    }
                                }

                                AddCell(assetName, identifier, value, categoryName, languageName, languageIndex, items, languages, categories, ref numType0, ref numType1, ref numType2, ref numType3, ref emptyIdCount, ref emptyIdNoValueCount);
                            }
                        }

                        // <Performance issue> Warn if a category contains a large number of no-id and no-value entries
                        if (emptyIdNoValueCount > 100)
                        {
                            UnityEngine.Debug.LogWarningFormat("{2} entries found in {0} at sheet {1} with no IDs and no values (Performance issue)", assetName, categoryName, emptyIdNoValueCount);
                            emptyIdsWithNoValue += emptyIdNoValueCount;
                        }

                        // <Error> Report no-ID entries that do have a value
                        if (emptyIdCount != 0)
                        {
                            UnityEngine.Debug.LogErrorFormat("{2} entries found in {0} at sheet {1} with no IDs but assigned values", assetName, categoryName, emptyIdCount);
                            emptyIds += emptyIdCount;
                        }
                    }
                }
            }
            finally
            {
                if (zf != null)
                {
                    zf.IsStreamOwner = true;
                    zf.Close();
                }
            }
        }

        public static void RefreshLocaleDataPaths(string path, string outputPath, bool generateLocaleID)
        {
            RefreshLocaleDataPaths(new[] { path }, outputPath, generateLocaleID);
        }

        public static void RefreshLocaleDataPaths(string[] paths, string outputPath, bool generateLocaleID)
        {
            var assets = new List<string>();
            for (var i = 0; i < kSupportedExtensions.Length; i++)
            {
                foreach (var p in paths)
                {
                    var files = Directory.GetFiles(p, "*" + kSupportedExtensions[i], SearchOption.AllDirectories);
                    if (files.Length > 0)
                    {
                        assets.AddRange(files);
                    }
                }
            }
            RefreshLocaleData(assets.ToArray(), outputPath, generateLocaleID);
        }

        private static string AppendLanguage(string errorLanguages, string languageName)
        {
            if (!string.IsNullOrEmpty(errorLanguages))
            {
                errorLanguages += ", ";
            }
            errorLanguages += languageName;
            return errorLanguages;
        }

        private static ErrorType ValidateFormat(string input, out int formatCount)
        {
            formatCount = 0;
            ErrorType errorType = ErrorType.None;
            int balance = 0;

            for (int i = 0; i < input.Length; i++)
            {
                if (input[i] == '{')
                {
                    if (i < input.Length - 1 && input[i + 1] == ' ')
                    {
                        errorType |= ErrorType.FormatSyntaxError;
                    }

                    balance++;
                    formatCount++;
                }
                if (input[i] == '}')
                {
                    if (i > 0 && input[i - 1] == ' ')
                    {
                        errorType |= ErrorType.FormatSyntaxError;
                    }

                    balance--;
                }

                if (balance < 0 || balance > 1)
                {
                    errorType |= ErrorType.FormatSyntaxError;
                }
            }

            if (balance != 0)
            {
                errorType |= ErrorType.FormatSyntaxError;
            }

            return errorType;
        }

        public static void RefreshLocaleData(string[] assets, string outputPath, bool generateLocaleID)
        {
            if (assets.Length == 0)
            {
                Debug.LogError("Empty input produced no output.");
                return;
            }
            if (string.IsNullOrEmpty(outputPath))
            {
                Debug.LogError("Output path is empty.");
                return;
            }

            Stopwatch watch = new Stopwatch();
            watch.Start();

            var items = new Dictionary<string, LocaleItem>();
            var languages = new Dictionary<string, int>();
            var categories = new Dictionary<string, int>();

            languages.Add(kDefaultLanguage, 0);
            var emptyIds = 0;
            var emptyIdsWithNoValue = 0;
            var numType0 = 0;
            var numType1 = 0;
            var numType2 = 0;
            var numType3 = 0;
            var numFiles = 0;
            var numIds = 0;
            var numStrings = 0;
            var numWords = 0;

            foreach (string asset in assets)
            {
                if (IsLocaleAsset(asset))
                {
                    string lang = Path.GetFileName(asset).Substring(0, 2);
                    if (!languages.ContainsKey(lang))
                    {
                        languages.Add(lang, languages.Count);
                    }
                }
            }
            
            foreach (string asset in assets)
            {
                if (IsLocaleAsset(asset))
                {
                    numFiles++;
                    
                    if (Path.GetExtension(asset) == kSupportedExtensions[0])
                    {
                        ReadExcelXML(asset, items, languages, categories, ref numType0, ref numType1, ref numType2, ref numType3, ref emptyIds, ref emptyIdsWithNoValue);
                    }
                    else if (Path.GetExtension(asset) == kSupportedExtensions[1])
                    {
                        ReadODSFile(asset, items, languages, categories, ref numType0, ref numType1, ref numType2, ref numType3, ref emptyIds, ref emptyIdsWithNoValue);
                    }
                    else if (Path.GetExtension(asset) == kSupportedExtensions[2])
                    {
                        ReadTXTFile(asset, items, languages, categories, ref numType0, ref numType1, ref numType2, ref numType3);
                    }
                }
            }
            
            var errors = 0;
            var missing = 0;
            
            if (emptyIdsWithNoValue != 0)
            {
                Debug.LogWarningFormat("{0} total entries found with no IDs and no values (Performance issue)", emptyIdsWithNoValue);
                missing += emptyIdsWithNoValue;
            }

            if (emptyIds != 0)
            {
                Debug.LogErrorFormat("{0} total entries found with no IDs but assigned values", emptyIds);
                errors += emptyIds;
            }

            var defaultLanguageError = false;

            foreach (var item in items)
            {
                numIds++;
                
                if (item.Value.type == 0)
                {
                    if (item.Key == "LANGUAGE_APPID")
                    {
                        continue;
                    }

                    var error = ErrorType.None;
                    var missingLanguageNames = string.Empty;
                    var differentLanguageNames = string.Empty;
                    var errorLanguages = string.Empty;

                    int formatCount = 0;
                    bool testedValueIsPointer = false;
                    foreach (var language in languages)
                    {
                        var languageName = language.Key;
                        var languageIndex = language.Value;

                        if (item.Value.strings[languageIndex] == null)
                        {
                            missingLanguageNames = AppendLanguage(missingLanguageNames, languageName);

                            if (languageName == kDefaultLanguage)
                            {
                                defaultLanguageError = true;
                                error |= ErrorType.MissingID;
                                errors++;
                            }
                        }
                        else
                        {
                            var text = item.Value.strings[languageIndex];

                            // If word value is a key, we should not validate it
                            // since some languages might have different format count
                            if (IsIDPointerValue(text))
                            {
                                testedValueIsPointer = true;
                            }
                            
                            ErrorType checkResult = ValidateFormat(text, out int count);
                            if (languageName == kDefaultLanguage)
                            {
                                formatCount = count;
                            }
                            else
                            {
                                if (formatCount != count && !testedValueIsPointer)
                                {
                                    differentLanguageNames = AppendLanguage(differentLanguageNames, languageName);
                                    error |= ErrorType.FormatCountMismatch;
                                    errors++;
                                }
                            }

                            if (checkResult.HasFlag(ErrorType.FormatSyntaxError))
                            {
                                errorLanguages = AppendLanguage(errorLanguages, languageName);
                                errors++;
                            }

                            error |= checkResult;
                        }
                    }

                    if (error != ErrorType.None)
                    {
                        if (error == ErrorType.MissingID)
                        {
                            Debug.LogErrorFormat("Missing ID {0} for {1}", item.Key, missingLanguageNames);
                        }
                        else if (error == ErrorType.FormatSyntaxError)
                        {
                            Debug.LogErrorFormat("Error in formatting syntax for ID {0} in {1}", item.Key, errorLanguages);
                        }
                        else if (error == ErrorType.FormatCountMismatch)
                        {
                            Debug.LogErrorFormat("Error in formatting count (expected {0}) for ID {1} in {2}", formatCount, item.Key, differentLanguageNames);
                        }
                    }
                }
                else if (item.Value.type == 1)
                {
                    var arrayStringsCount = item.Value.arrayStrings.Count;
                    for (var i = 0; i < arrayStringsCount; i++)
                    {
                        if (!item.Value.arrayStrings.ContainsKey(i))
                        {
                            Debug.LogWarning("Index (" + i + ") missing in array: " + item.Key + ". Indexes will be compacted. (This message is harmless if the behaviour is intended.)");
                            missing++;
                        }
                    }

                    // Adjust indexes
                    if (item.Value.arrayStrings.Count > 0)
                    {
                        List<int> indexes = new List<int>(item.Value.arrayStrings.Keys);
                        indexes.Sort();

                        for (int i = 0; i < indexes.Count; i++)
                        {
                            item.Value.arrayStrings.ChangeKey(indexes[i], i);
                        }
                    }
                    
                    foreach (var stringItem in item.Value.arrayStrings)
                    {
                        var error = ErrorType.None;
                        var missingLanguageNames = string.Empty;
                        var differentLanguageNames = string.Empty;
                        var errorLanguages = string.Empty;

                        int formatCount = 0;
                        bool testedValueIsPointer = false;

                        foreach (var language in languages)
                        {
                            var languageName = language.Key;
                            var languageIndex = language.Value;

                            if (stringItem.Value[languageIndex] == null)
                            {
                                missingLanguageNames = AppendLanguage(missingLanguageNames, languageName);

                                if (languageName == kDefaultLanguage)
                                {
                                    defaultLanguageError = true;
                                    error |= ErrorType.MissingID;
                                    errors++;
                                }
                            }
                            else
                            {
                                var text = stringItem.Value[languageIndex];

                                // If word value is a key, we should not validate it
                                // since some languages might have different format count
                                if (IsIDPointerValue(text))
                                {
                                    testedValueIsPointer = true;
                                }

                                ErrorType checkResult = ValidateFormat(text, out int count);
                                if (languageName == kDefaultLanguage)
                                {
                                    formatCount = count;
                                }
                                else
                                {
                                    if (formatCount != count && !testedValueIsPointer)
                                    {
                                        differentLanguageNames = AppendLanguage(differentLanguageNames, languageName);
                                        error |= ErrorType.FormatCountMismatch;
                                        errors++;
                                    }
                                }
                                if (checkResult.HasFlag(ErrorType.FormatSyntaxError))
                                {
                                    errorLanguages = AppendLanguage(errorLanguages, languageName);
                                    errors++;
                                }

                                error |= checkResult;
                            }
                        }

                        if (error != ErrorType.None)
                        {
                            if (error == ErrorType.MissingID)
                            {
                                Debug.LogErrorFormat("Missing ID {0}:{1} for {2}", item.Key, stringItem.Key, missingLanguageNames);
                            }
                            else if (error == ErrorType.FormatSyntaxError)
                            {
                                Debug.LogErrorFormat("Error in formatting syntax for ID {0}:{1} in {2}", item.Key, stringItem.Key, errorLanguages);
                            }
                            else if (error == ErrorType.FormatCountMismatch)
                            {
                                Debug.LogErrorFormat("Error in formatting count (expected {0}) for ID {1}:{2} in {3}", formatCount, item.Key, stringItem.Key, differentLanguageNames);
                            }
                        }
                    }
                }
                else if (item.Value.type == 2)
                {
                    foreach (var keyItem in item.Value.dictStrings)
                    {
                        var error = ErrorType.None;
                        var missingLanguageNames = string.Empty;
                        var differentLanguageNames = string.Empty;
                        var errorLanguages = string.Empty;

                        int formatCount = 0;
                        bool testedValueIsPointer = false;

                        foreach (var language in languages)
                        {
                            var languageName = language.Key;
                            var languageIndex = language.Value;

                            if (keyItem.Value[languageIndex] == null)
                            {
                                missingLanguageNames = AppendLanguage(missingLanguageNames, languageName);

                                if (languageName == kDefaultLanguage)
                                {
                                    defaultLanguageError = true;
                                    error |= ErrorType.MissingID;
                                    errors++;
                                }
                            }
                            else
                            {
                                var text = keyItem.Value[languageIndex];
                                
                                // If word value is a key, we should not validate it
                                // since some languages might have different format count
                                if (IsIDPointerValue(text))
                                {
                                    testedValueIsPointer = true;
                                }

                                ErrorType checkResult = ValidateFormat(text, out int count);
                                if (languageName == kDefaultLanguage)
                                {
                                    formatCount = count;
                                }
                                else
                                {
                                    if (formatCount != count && !testedValueIsPointer)
                                    {
                                        differentLanguageNames = AppendLanguage(differentLanguageNames, languageName);
                                        error |= ErrorType.FormatCountMismatch;
                                        errors++;
                                    }
                                }
                                if (checkResult.HasFlag(ErrorType.FormatSyntaxError))
                                {
                                    errorLanguages = AppendLanguage(errorLanguages, languageName);
                                    errors++;
                                }

                                error |= checkResult;
                            }
                        }

                        if (error != ErrorType.None)
                        {
                            if (error == ErrorType.MissingID)
                            {
                                Debug.LogErrorFormat("Missing ID {0}[{1}] for {2}", item.Key, keyItem.Key, missingLanguageNames);
                            }
                            else if (error == ErrorType.FormatSyntaxError)
                            {
                                Debug.LogErrorFormat("Error in formatting syntax for ID {0}[{1}] in {2}", item.Key, keyItem.Key, errorLanguages);
                            }
                            else if (error == ErrorType.FormatCountMismatch)
                            {
                                Debug.LogErrorFormat("Error in formatting count (expected {0}) for ID {1}[{2}] in {3}", formatCount, item.Key, keyItem.Key, differentLanguageNames);
                            }
                        }
                    }
                }
                else if (item.Value.type == 3)
                {
                    foreach (KeyValuePair<string, Dictionary<int, string[]>> dict in item.Value.dictArrayStrings)
                    {
                        var dictCount = dict.Value.Count;
                        for (var i = 0; i < dictCount; i++)
                        {
                            if (!dict.Value.ContainsKey(i))
                            {
                                Debug.LogWarning("Index (" + i + ") missing in array: " + item.Key + "[" + dict.Key + "]. Indexes will be compacted. (This message is harmless if the behaviour is intended.)");
                                missing++;
                            }
                        }

                        // Adjust indexes
                        if (dict.Value.Count > 0)
                        {
                            List<int> indexes = new List<int>(dict.Value.Keys);
                            indexes.Sort();

                            for (int i = 0; i < indexes.Count; i++)
                            {
                                dict.Value.ChangeKey(indexes[i], i);
                            }
                        }
                    }

                    foreach (KeyValuePair<string, Dictionary<int, string[]>> dict in item.Value.dictArrayStrings)
                    {
                        foreach (var stringItem in dict.Value)
                        {
                            var error = ErrorType.None;
                            var missingLanguageNames = string.Empty;
                            var differentLanguageNames = string.Empty;
                            var errorLanguages = string.Empty;

                            int formatCount = 0;
                            bool testedValueIsPointer = false;

                            foreach (var language in languages)
                            {
                                var languageName = language.Key;
                                var languageIndex = language.Value;

                                if (stringItem.Value[languageIndex] == null)
                                {
                                    missingLanguageNames = AppendLanguage(missingLanguageNames, languageName);

                                    if (languageName == kDefaultLanguage)
                                    {
                                        defaultLanguageError = true;
                                        error |= ErrorType.MissingID;
                                        errors++;
                                    }
                                }
                                else
                                {
                                    var text = stringItem.Value[languageIndex];

                                    // If word value is a key, we should not validate it
                                    // since some languages might have different format count
                                    if (IsIDPointerValue(text))
                                    {
                                        testedValueIsPointer = true;
                                    }

                                    ErrorType checkResult = ValidateFormat(text, out int count);
                                    if (languageName == kDefaultLanguage)
                                    {
                                        formatCount = count;
                                    }
                                    else
                                    {
                                        if (formatCount != count && !testedValueIsPointer)
                                        {
                                            differentLanguageNames = AppendLanguage(differentLanguageNames, languageName);
                                            error |= ErrorType.FormatCountMismatch;
                                            errors++;
                                        }
                                    }
                                    if (checkResult.HasFlag(ErrorType.FormatSyntaxError))
                                    {
                                        errorLanguages = AppendLanguage(errorLanguages, languageName);
                                        errors++;
                                    }

                                    error |= checkResult;
                                }
                            }

                            if (error != ErrorType.None)
                            {
                                if (error == ErrorType.MissingID)
                                {
                                    Debug.LogErrorFormat("Missing ID {0}[{1}]:{2} for {3}", item.Key, dict.Key, stringItem.Key, missingLanguageNames);
                                }
                                else if (error == ErrorType.FormatSyntaxError)
                                {
                                    Debug.LogErrorFormat("Error in formatting syntax for ID {0}[{1}]:{2} in {3}", item.Key, dict.Key, stringItem.Key, errorLanguages);
                                }
                                else if (error == ErrorType.FormatCountMismatch)
                                {
                                    Debug.LogErrorFormat("Error in formatting count (expected {0}) for ID {1}[{2}]:{3} in {4}", formatCount, item.Key, dict.Key, stringItem.Key, differentLanguageNames);
                                }
                            }
                        }
                    }
                }
            }

            if (defaultLanguageError)
            {
                Debug.LogError("A previous error in the default language prevented the locale to compile. Please fix all 'en' errors to continue...");
                return;
            }

            if (generateLocaleID)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Application.dataPath, kGeneratedPath)));

                    using (FileStream fs = new FileStream(Path.Combine(Application.dataPath, kGeneratedPath) + "LocaleID" + kGeneratedExt, FileMode.Create, FileAccess.Write))
                    {
                        using (var textWriter = new System.IO.StreamWriter(fs))
                        {
                            var max = 0;
                            foreach (string key in categories.Keys)
                            {
                                int keyLength = key.Length;
                                if (max < keyLength)
                                {
                                    max = keyLength;
                                }
                            }

                            textWriter.Write("using ColossalFramework.Globalization;\n\n");
                            textWriter.Write("// This file is generated. Do not edit!\npublic class LocaleID\n{\n");
                            foreach (var item in items)
                            {
                                textWriter.Write("     ");
                                string category = string.Empty;
                                if (max > 0)
                                {
                                    category = "category = \"" + item.Value.category + "\", ";
                                }
                                string line = "[Locale(file = \"" + item.Value.file + "\", " + category + "hideInEditor = " + item.Value.isComposite.ToString().ToLower() + ")]";
                                textWriter.Write(line + Spacing(line, 75, max));

                                textWriter.Write("public const string " + item.Key.Replace(' ', '_') + " = \"" + item.Key + "\";\n");
                            }
                            textWriter.Write("}\n");
                        }
                    }
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log(ex.GetType() + " " + ex.Message);
                }
            }
            
            var ids = new Dictionary<Locale.Key, Locale.Key>();

            Directory.CreateDirectory(outputPath);
            foreach (var language in languages)
            {
                var languageName = language.Key;
                var languageIndex = language.Value;

                var substitutes = new List<string>();

                var data = new Locale();
                data.m_LocalizedStrings = new Dictionary<Locale.Key, string>(numType0 + numType1 + numType2);
                data.m_LocalizedStringsCount = new Dictionary<Locale.Key, int>(numType1);

                foreach (var item in items)
                {
                    var itemType = item.Value.type;
                    
                    switch (itemType)
                    {
                        case 0:
                            
                            if (item.Value.strings[languageIndex] == null)
                            {
                                // Exempt language appid
                                if (item.Key != "LANGUAGE_APPID")
                                {
                                    data.m_LocalizedStrings.Add(new Locale.Key { m_Identifier = item.Key }, item.Value.strings[0]);
                                    substitutes.Add(item.Key);
                                }
                            }
                            else
                            {
                                var text = item.Value.strings[languageIndex];

                                if (languageIndex == 0)
                                {
                                    numStrings++;
                                    numWords += CountWords(text);
                                }

                                if (item.Key == "LANGUAGE")
                                {
                                    data.m_NativeName = text;
                                }
                                if (item.Key == "LANGUAGE_ENGLISH")
                                {
                                    data.m_EnglishName = text;
                                }
                                if (item.Key == "LANGUAGE_APPID")
                                {
                                    data.m_SteamAppID = uint.Parse(text);
                                }

                                data.m_LocalizedStrings.Add(new Locale.Key { m_Identifier = item.Key }, text);
                            }
                            break;
                        case 1:
                            var key1 = new Locale.Key { m_Identifier = item.Key };
                            if (!data.m_LocalizedStringsCount.ContainsKey(key1))
                            {
                                data.m_LocalizedStringsCount.Add(key1, item.Value.arrayStrings.Count);
                            }

                            foreach (var stringItem in item.Value.arrayStrings)
                            {
                                if (stringItem.Value[languageIndex] == null)
                                {
                                    data.m_LocalizedStrings.Add(new Locale.Key { m_Identifier = item.Key, m_Index = stringItem.Key }, stringItem.Value[0]);
                                    substitutes.Add(string.Format("{0}:{1}", item.Key, stringItem.Key));
                                }
                                else
                                {
                                    var text = stringItem.Value[languageIndex];

                                    if (languageIndex == 0)
                                    {
                                        numStrings++;
                                        numWords += CountWords(text);
                                    }

                                    data.m_LocalizedStrings.Add(new Locale.Key { m_Identifier = item.Key, m_Index = stringItem.Key }, text);
                                }
                            }
                            break;
                        case 2:
                            foreach (var keyItem in item.Value.dictStrings)
                            {
                                if (keyItem.Value[languageIndex] == null)
                                {
                                    data.m_LocalizedStrings.Add(new Locale.Key { m_Identifier = item.Key, m_Key = keyItem.Key }, keyItem.Value[0]);
                                    substitutes.Add(string.Format("{0}[{1}]", item.Key, keyItem.Key));
                                }
                                else
                                {
                                    var text = keyItem.Value[languageIndex];

                                    if (languageIndex == 0)
                                    {
                                        numStrings++;
                                        numWords += CountWords(text);
                                    }

                                    data.m_LocalizedStrings.Add(new Locale.Key { m_Identifier = item.Key, m_Key = keyItem.Key }, text);
                                }
                            }
                            break;
                        case 3:
                            foreach (KeyValuePair<string, Dictionary<int, string[]>> dict in item.Value.dictArrayStrings)
                            {
                                foreach (var stringItem in dict.Value)
                                {
                                    var key3 = new Locale.Key { m_Identifier = item.Key, m_Key = dict.Key };
                                    if (!data.m_LocalizedStringsCount.ContainsKey(key3))
                                    {
                                        data.m_LocalizedStringsCount.Add(key3, dict.Value.Count);
                                    }

                                    if (stringItem.Value[languageIndex] == null)
                                    {
                                        data.m_LocalizedStrings.Add(new Locale.Key { m_Identifier = item.Key, m_Key = dict.Key, m_Index = stringItem.Key }, stringItem.Value[0]);
                                        substitutes.Add(string.Format("{0}[{1}]:{2}", item.Key, dict.Key, stringItem.Key));
                                    }
                                    else
                                    {
                                        var text = stringItem.Value[languageIndex];

                                        if (languageIndex == 0)
                                        {
                                            numStrings++;
                                            numWords += CountWords(text);
                                        }

                                        data.m_LocalizedStrings.Add(new Locale.Key { m_Identifier = item.Key, m_Key = dict.Key, m_Index = stringItem.Key }, text);
                                    }
                                }
                            }
                            break;
                    }
                }
                
                if (languageName == kDefaultLanguage)
                {
                    // Check for any defaultLanguage strings that represent keys as well.
                    // We want to warn if they don't exist
                    foreach (var kvp in data.m_LocalizedStrings)
                    {
                        string testedValue = data.m_LocalizedStrings[kvp.Key];
                        if (IsIDPointerValue(testedValue, data))
                        {
                            var value = new Locale.Key(testedValue);
                            ids.Add(kvp.Key, value);
                        }
                    }
                }

                // Iterate and swap
                foreach(var idp in ids)
                {
                    // Check that it exists
                    if (data.m_LocalizedStrings.ContainsKey(idp.Key) && data.m_LocalizedStrings.ContainsKey(idp.Value))
                    {
                        var value = data.m_LocalizedStrings[idp.Value];
                        data.m_LocalizedStrings[idp.Key] = value;
                    }
                    else
                    {
                        Debug.LogErrorFormat(
                            "{0}: Could not replace {1} with {2} because one of the IDs does not exist in this language.",
                            languageName, idp.Key.ToString(), idp.Value.ToString());
                    }
                }

                using (FileStream outFile = new FileStream(Path.Combine(outputPath, languageName + ".locale"), FileMode.Create, FileAccess.Write))
                {
                    DataSerializer.Serialize(outFile, DataSerializer.Mode.File, 3u, data);
                }

                if (substitutes.Count > 0)
                {
                    UnityEngine.Debug.LogWarning(substitutes.Count + " missing strings substituted with english for " + languageName + Environment.NewLine + FormatSubstitutes(substitutes));
                    missing += substitutes.Count;
                }
            }

            watch.Stop();
            if (errors > 0)
            {
                Debug.LogErrorFormat("Processed {0} files with <b>{6} error(s)</b> and <b>{7} warning(s)</b> ({1} ids, {2} strings, {3} words in default language) for {4} language(s) in {5}s",
                    numFiles, numIds, numStrings, numWords, languages.Count, watch.ElapsedMilliseconds * 0.001f, errors, missing);
            }
            else if (missing > 0)
            {
                Debug.LogWarningFormat("Processed {0} files with <b>{6} warning(s)</b> ({1} ids, {2} strings, {3} words in default language) for {4} language(s) in {5}s",
                    numFiles, numIds, numStrings, numWords, languages.Count, watch.ElapsedMilliseconds * 0.001f, missing);
            }
            else
            {
                Debug.LogFormat("Processed {0} files ({1} ids, {2} strings, {3} words in default language) for {4} language(s) in {5}s",
                    numFiles, numIds, numStrings, numWords, languages.Count, watch.ElapsedMilliseconds * 0.001f);
            }

            if (ids.Count > 0)
            {
                var changedKeys = "";
                foreach (var keys in ids)
                {
                    changedKeys = Environment.NewLine + keys.Key.ToString() + " with " + keys.Value.ToString() + changedKeys;
                }

                Debug.LogFormat("{3} Locale IDs point to other IDs and were replaced:{0}{1}{2}", Environment.NewLine, changedKeys, Environment.NewLine, ids.Count.ToString());
            }

            watch.Reset();
        }

        private static bool IsIDPointerValue(string text, Locale data)
        {
            // A foreign ID key should have no spaces at all in its text
            if (text.Contains(" "))
            {
                return false;
            }

            // A foreign ID key should contain a not-allowed-to-be-in-keys character
            bool hasKeyCharacter = text.Contains("_") || text.Contains("[") || text.Contains(":");
            if (!hasKeyCharacter)
            {
                return false;
            }

            return data.Exists(new Locale.Key(text));
        }

        private static bool IsIDPointerValue(string text)
        {
            // A foreign ID key should have no spaces at all in its text
            if (text.Contains(" "))
            {
                return false;
            }

            // A foreign ID key should contain a not-allowed-to-be-in-keys character
            bool hasKeyCharacter = text.Contains("_") || text.Contains("[") || text.Contains(":");
            if (!hasKeyCharacter)
            {
                return false;
            }

            // We take a leap of faith.. any identifier is a foreign pointer
            return true;
        }

        private static string FormatSubstitutes(List<string> substitutes)
        {
            string text = string.Empty;
            foreach (string substitute in substitutes)
            {
                text += substitute + Environment.NewLine;
            }
            return text;
        }

        private static void ShowHelp(OptionSet p, string tool)
        {
            Debug.Log("Usage: " + tool + " inputPath [outputPath]");
            Debug.Log("Convert OpenDocument Spreadsheets (ODS) and Excel XML files to Colossal Order's internal format.");
            Debug.Log("");
            Debug.Log("The two first letters of a localization files define the language group it is processed for. (Example: 'en' for English)");
            Debug.Log("Each language group must contain a single special locale ID 'LANGUAGE' which specify the name of the language.");
            Debug.Log("All valid localization files in <inputPath> and its sub folders will be read and combined to a single output.");
            Debug.Log("");
            Debug.Log("Options:");
            var descriptions = new StringWriter();
            p.WriteOptionDescriptions(descriptions);
            Debug.Log(descriptions);
        }

        public static void BatchImport(string[] args)
        {
            var showHelp = false;
            string inputPath = null;
            string outputPath = null;

            var options = new OptionSet
            {
                { "i|inputPath=", "The {PATH} containing localization files", v => inputPath = v },
                { "o|outputPath=", "The {PATH} to output processed localization files", v => outputPath = v },
                { "h|help", "Display help", v => showHelp = v != null },
            };

            try
            {
                options.Parse(args);
            }
            catch (OptionException ex)
            {
                Debug.LogError("An error occurred. " + ex.GetType() + " " + ex.Message);
                showHelp = true;
            }

            if (string.IsNullOrEmpty(inputPath) || showHelp)
            {
                ShowHelp(options, args.Length > 0 ? args[0] : "Locale");
                return;
            }

            inputPath = string.IsNullOrEmpty(Path.GetExtension(inputPath)) ? inputPath : Path.GetDirectoryName(inputPath);
            outputPath = string.IsNullOrEmpty(Path.GetExtension(outputPath)) ? outputPath : Path.GetDirectoryName(outputPath);

            if(string.IsNullOrEmpty(outputPath))
            {
                outputPath = inputPath;
            }

            RefreshLocaleDataPaths(inputPath, outputPath, false);
        }
    }
}
