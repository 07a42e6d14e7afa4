/*
 * Maps an XML options document onto a tree of serializable classes, and merges a newer copy of
 * that tree into an older one. OptDataParse.Parse reads a file into an OptDataDefine, and
 * SaveOptData writes one back; both show any exception in a message box and return without
 * rethrowing. SynNewOptDataFile walks the new tree from the top down. It matches dictionaries by
 * name and type, entries by their key's type and text, and array items by value. Anything
 * unmatched is appended to the old tree's arrays, and matched single values that have text on both
 * sides take the new text. The old tree is changed in place and the new one is only read, so
 * appended nodes become shared by both trees.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Collections.Generic;

namespace AutoPkgManager
{
    /// <summary>
    /// Root element of the document, named Single. Its Single child becomes OptSingleData and its
    /// Dictionary children become OptDictionaryData.
    /// </summary>
    [Serializable()]
    [XmlRoot("Single", IsNullable = false)]
    public class OptDataDefine
    {
        /// <summary>
        /// Compared together with Type, Method and OptSingleData by SynNewOptDataFile to decide
        /// whether two documents describe the same thing before anything is merged.
        /// </summary>
        [XmlAttribute("xml:space")]
        public string OptSpace { get; set; }
        [XmlAttribute("Type")]
        public string OptType { get; set; }
        [XmlAttribute("Method")]
        public string OptMethod { get; set; }

        [XmlElement("Single")]
        public OptSingle OptSingleData { get; set; }

        [XmlElement("Dictionary")]
        public OptDictionary[] OptDictionaryData { get; set; }

        /// <summary>
        /// Linear search that returns the first dictionary whose Name and Type both compare equal
        /// to the arguments (case-sensitive string.Compare), or null when none matches. Two
        /// dictionaries with the same name but different types are treated as distinct.
        /// </summary>
        public OptDictionary GetOptDic(string sName, string sType)
        {
            foreach (OptDictionary iData in OptDictionaryData)
            {
                if (string.Compare(iData.OptDictionaryName, sName) == 0 && string.Compare(iData.OptDictionaryType, sType) == 0)
                {
                    return iData;
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Name and Type attributes plus element text. Equals counts two instances as equal only when
    /// all three strings compare equal, and two nulls compare equal under string.Compare.
    /// </summary>
    [Serializable()]
    public class OptSingle
    {
        [XmlAttribute("Name")]
        public string SingleName { get; set; }
        [XmlAttribute("Type")]
        public string SingleType { get; set; }
        [XmlText()]
        public string SingleValue { get; set; }
        public bool Equals(OptSingle single)
        {
            if (string.Compare(single.SingleName, SingleName) == 0 && string.Compare(single.SingleType, SingleType) == 0 &&
                string.Compare(single.SingleValue, SingleValue) == 0)
            {
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// Named, typed list of Entry elements. The merge code identifies a dictionary by its Name and
    /// Type pair.
    /// </summary>
    [Serializable()]
    public class OptDictionary
    {
        [XmlAttribute("Type")]
        public string OptDictionaryType { get; set; }

        [XmlAttribute("Name")]
        public string OptDictionaryName { get; set; }

        [XmlElement("Entry")]
        public Entry[] OptDictionaryEntrys { get; set; }

        /// <summary>
        /// Returns the first entry whose key matches by Key.Equals, which means the same KeySingle
        /// type and text, or null when none matches.
        /// </summary>
        public Entry GetEntry(Key entryKey)
        {
            foreach (Entry iEntry in OptDictionaryEntrys)
            {
                if (iEntry.EntryKey.Equals(entryKey))
                {
                    return iEntry;
                }
            }
            return null;
        }
    }
    /// <summary>
    /// One key/value pair inside a dictionary.
    /// </summary>
    [Serializable()]
    public class Entry
    {
        [XmlElement("Key")]
        public Key EntryKey { get; set; }
        [XmlElement("Value")]
        public EntryValue entryValue { get; set; }

        public bool Equals(Key key)
        {
            if (EntryKey.Equals(key))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both ShouldSerialize methods follow the XmlSerializer naming convention and depend only
        /// on entryValue. An entry without a value is therefore written without its key as well, as
        /// an empty Entry element.
        /// </summary>
        public bool ShouldSerializeEntryKey()
        {
            return entryValue != null;
        }
        public bool ShouldSerializeentryValue()
        {
            return entryValue != null;
        }
    }
    /// <summary>
    /// Wraps one KeySingle. Equality delegates to KeySingle.Equals, so a key is identified by its
    /// type and text alone.
    /// </summary>
    [Serializable()]
    public class Key
    {
        [XmlElement("Single")]
        public KeySingle keySingle { get; set; }

        public bool Equals(Key key)
        {
            if (keySingle.Equals(key.keySingle))
            {
                return true;
            }
            return false;
        }
    }
    [Serializable()]
    public class KeySingle
    {
        [XmlAttribute("Type")]
        public string KeySingleType { get; set; }
        [XmlText()]
        public string KeySingleValue { get; set; }

        /// <summary>
        /// Uses ==, which is ordinal string equality, whereas the other Equals methods here use
        /// culture-aware string.Compare.
        /// </summary>
        public bool Equals(KeySingle ks)
        {
            if (ks.KeySingleType == KeySingleType && ks.KeySingleValue == KeySingleValue)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A value may carry a single, an array and dictionaries at the same time; SynEntryValue merges
    /// each of the three separately.
    /// </summary>
    [Serializable()]
    public class EntryValue
    {
        [XmlElement("Single")]
        public ValueSingle EntryValueSingle { get; set; }
        [XmlElement("Array")]
        public ValueArray EntryValueArray { get; set; }
        [XmlElement("Dictionary")]
        public OptDictionary[] EntryValueDic { get; set; }

        public OptDictionary GetOptDic(string sName, string sType)
        {
            foreach (OptDictionary iData in EntryValueDic)
            {
                if (string.Compare(iData.OptDictionaryName, sName) == 0 && string.Compare(iData.OptDictionaryType, sType) == 0)
                {
                    return iData;
                }
            }
            return null;
        }

        /// <summary>
        /// Each of these keeps a null member out of the written XML.
        /// </summary>
        public bool ShouldSerializeEntryValueSingle()
        {
            return EntryValueSingle != null;
        }
        public bool ShouldSerializeEntryValueArray()
        {
            return EntryValueArray != null;
        }
        public bool ShouldSerializeEntryValueDic()
        {
            return EntryValueDic != null;
        }

    }

    /// <summary>
    /// Holds either plain text (SingleValue) or a structured value made of a Type/Method pair, a
    /// nested Single and nested dictionaries. SynEntryValueSingle checks the text case first.
    /// </summary>
    [Serializable()]
    public class ValueSingle
    {
        [XmlAttribute("Type")]
        public string ValueSingleType { get; set; }
        [XmlAttribute("Method")]
        public string ValueSingleMethod { get; set; }

        [XmlElement("Single")]
        public OptSingle ValueSingleSig { get; set; }
        [XmlElement("Dictionary")]
        public OptDictionary[] ValueSingleDic { get; set; }
        [XmlText()]
        public string SingleValue { get; set; }

        public OptDictionary GetOptDic(string sName, string sType)
        {
            foreach (OptDictionary iData in ValueSingleDic)
            {
                if (string.Compare(iData.OptDictionaryName, sName) == 0 && string.Compare(iData.OptDictionaryType, sType) == 0)
                {
                    return iData;
                }
            }
            return null;
        }

        /// <summary>
        /// Empty strings are treated like null here, so an empty attribute or empty text is not
        /// written back.
        /// </summary>
        public bool ShouldSerializeValueSingleType()
        {
            return !string.IsNullOrEmpty(ValueSingleType);
        }
        public bool ShouldSerializeValueSingleMethod()
        {
            return !string.IsNullOrEmpty(ValueSingleMethod);
        }
        public bool ShouldSerializeValueSingleSig()
        {
            return ValueSingleSig != null;
        }
        public bool ShouldSerializeValueSingleDic()
        {
            return ValueSingleDic != null;
        }
        public bool ShouldSerializeSingleValue()
        {
            return !string.IsNullOrEmpty(SingleValue);
        }
    }

    [Serializable()]
    public class ValueArray
    {
        [XmlAttribute("Type")]
        public string ValueArrayType { get; set; }
        [XmlElement("Single")]
        public KeySingle[] ValueArraySingles { get; set; }

        /// <summary>
        /// Membership test by KeySingle.Equals (type and text). The array merge uses it to append
        /// only the items the old array lacks.
        /// </summary>
        public bool Exists(KeySingle keySingle)
        {
            foreach (KeySingle iSingle in ValueArraySingles)
            {
                if (iSingle.Equals(keySingle))
                {
                    return true;
                }
            }
            return false;
        }
    }

    class OptDataParse
    {
        /// <summary>
        /// Returns null when the file is missing, and also when opening or deserializing fails; in
        /// the failure case the exception message is shown in a message box first.
        /// </summary>
        public static OptDataDefine Parse(String sPath)
        {
            Stream s = null;
            XmlReader reader = null;
            try
            {
                if (!File.Exists(sPath))
                {
                    return null;
                }
                s = new FileStream(sPath, FileMode.Open, FileAccess.Read);
                reader = XmlReader.Create(s);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(OptDataDefine));
                return xmlSerializer.Deserialize(reader) as OptDataDefine;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Any existing file is deleted first, so the OpenOrCreate stream starts empty; otherwise
        /// an older, longer file would keep its tail after the new content.
        /// </summary>
        public static void SaveOptData(string sPath, OptDataDefine OptData)
        {
            Stream s = null;
            XmlWriter writer = null;
            try
            {
                if (File.Exists(sPath))
                {
                    File.Delete(sPath);
                }
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(OptDataDefine));
                s = new FileStream(sPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                // Writes indented XML with a declaration, encoded as UTF-16 (Encoding.Unicode).
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.OmitXmlDeclaration = false;
                settings.Encoding = Encoding.Unicode;
                writer = XmlWriter.Create(s, settings);
                // A namespace list whose only entry has an empty prefix stops the serializer from
                // adding its default xsi/xsd namespace declarations to the root element.
                XmlSerializerNamespaces nameSpace = new XmlSerializerNamespaces(new[] {
                    new XmlQualifiedName(string.Empty, "aa")    
                });
                xmlSerializer.Serialize(writer, OptData, nameSpace);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                // The writer is closed before the stream, so its buffered output is flushed into
                // the stream while the stream is still open.
                if (writer != null)
                {
                    writer.Close();
                }
                if (s != null)
                {
                    s.Close();
                }
            }
        }

        /// <summary>
        /// Same delete-then-serialize sequence as SaveOptData, but with the serializer's default
        /// output settings and no namespace list.
        /// </summary>
        public static void SaveOptData1(string sPath, OptDataDefine OptData)
        {
            Stream s = null;
            try
            {
                if (File.Exists(sPath))
                {
                    File.Delete(sPath);
                }
                s = new FileStream(sPath, FileMode.OpenOrCreate, FileAccess.Write);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(OptDataDefine));
                xmlSerializer.Serialize(s, OptData);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }
        }
        //旧的项Data的数据
        /// <summary>
        /// 与新的项Data数据进行同步，保证两者拥有相同的数据
        /// </summary>
        /// <param name="oldOptData"></param>
        /// <param name="NewOptData"></param>
        public static void SynNewOptDataFile(OptDataDefine oldOptData, OptDataDefine NewOptData)
        {
            if (oldOptData == null || NewOptData == null)
            {
                return;
            }
            // Merging happens only when the roots match: the three root attributes are equal under
            // == and the root singles are equal by OptSingle.Equals. Otherwise the old tree is
            // left untouched.
            if (oldOptData.OptSpace == NewOptData.OptSpace && oldOptData.OptType == NewOptData.OptType &&
                oldOptData.OptMethod == NewOptData.OptMethod && oldOptData.OptSingleData.Equals(NewOptData.OptSingleData))
            {
                // Dictionaries missing from the old tree are collected first and appended after
                // the loop, so GetOptDic searches only the old dictionaries while the loop runs.
                List<OptDictionary> listAdd = new List<OptDictionary>();
                foreach (OptDictionary iOptDic in NewOptData.OptDictionaryData)
                {
                    OptDictionary oldDic = oldOptData.GetOptDic(iOptDic.OptDictionaryName, iOptDic.OptDictionaryType);
                    if (oldDic == null)
                    {
                        listAdd.Add(iOptDic);
                        continue;
                    }
                    SynDictionaryData(oldDic, iOptDic);
                }
                if (listAdd.Count > 0)
                {
                    // Example: 3 old dictionaries and 2 new ones give an array of 5. The old ones
                    // are copied to indexes 0 to 2, and the new ones go to 3 and 4 in their order
                    // in the new tree.
                    int newLenth = oldOptData.OptDictionaryData.Length + listAdd.Count;
                    int nIndex = oldOptData.OptDictionaryData.Length;

                    var newDic = new OptDictionary[newLenth];
                    Array.Copy(oldOptData.OptDictionaryData, newDic, nIndex);
                    foreach (var oDic in listAdd)
                    {
                        newDic[nIndex] = oDic;
                        ++nIndex;
                    }

                    oldOptData.OptDictionaryData = newDic;
                }
            }
        }

        /// <summary>
        /// Merges the entries of one matched dictionary pair. Entries whose key already exists have
        /// their values merged; the rest are appended after the old entries, which keep their
        /// order.
        /// </summary>
        private static void SynDictionaryData(OptDictionary oldOptDic, OptDictionary newOptDic)
        {
            // A new dictionary with no entries contributes nothing.
            if (newOptDic.OptDictionaryEntrys == null)
            {
                return;
            }
            // The empty array lets GetEntry and the append step below work on an old dictionary
            // that had no entries.
            if (oldOptDic.OptDictionaryEntrys == null)
            {
                oldOptDic.OptDictionaryEntrys = new Entry[0];
            }
            List<Entry> listAdd = new List<Entry>();
            foreach (Entry iEntry in newOptDic.OptDictionaryEntrys)
            {
                Entry oldEntry = oldOptDic.GetEntry(iEntry.EntryKey);
                if (oldEntry == null)
                {
                    listAdd.Add(iEntry);
                    continue;
                }
                // SynEntryValue dereferences both values, so matched entries are expected to carry
                // a Value element.
                SynEntryValue(oldEntry.entryValue, iEntry.entryValue);
            }
            if (listAdd.Count == 0)
            {
                return;
            }
            // An old dictionary without entries was given an empty array above, so it is not null here.
            int newLenth = oldOptDic.OptDictionaryEntrys.Length + listAdd.Count;
            int nIndex = oldOptDic.OptDictionaryEntrys.Length;
            var newEntry = new Entry[newLenth];
            Array.Copy(oldOptDic.OptDictionaryEntrys, newEntry, nIndex);
            foreach (var oDic in listAdd)
            {
                newEntry[nIndex] = oDic;
                ++nIndex;
            }
            oldOptDic.OptDictionaryEntrys = newEntry;
        }

        /// <summary>
        /// For the Single and Array parts, a part only the new value has is taken over by
        /// reference, a part both have is merged, and a part only the old value has is kept.
        /// </summary>
        private static void SynEntryValue(EntryValue oldEntryValue, EntryValue NewEntryValue)
        {
            if (oldEntryValue.EntryValueSingle != null && NewEntryValue.EntryValueSingle != null)   //两个个都是单一数据，则判断是否同步
            {
                SynEntryValueSingle(oldEntryValue.EntryValueSingle, NewEntryValue.EntryValueSingle);
            }
            else if (oldEntryValue.EntryValueSingle == null && NewEntryValue.EntryValueSingle != null)   //后者为单一数据
            {
                oldEntryValue.EntryValueSingle = NewEntryValue.EntryValueSingle;
            }

            if (oldEntryValue.EntryValueArray != null && NewEntryValue.EntryValueArray != null)         //都是数组数据
            {
                SynEntryValueArray(oldEntryValue.EntryValueArray, NewEntryValue.EntryValueArray);
            }
            else if (oldEntryValue.EntryValueArray == null && NewEntryValue.EntryValueArray != null)
            {
                oldEntryValue.EntryValueArray = NewEntryValue.EntryValueArray;
            }

            //字典类型
            if (NewEntryValue.EntryValueDic != null)
            {
                // Runs whenever the new value has dictionaries, even if the old value has none;
                // SynEntryValueDictionary creates the old array in that case.
                SynEntryValueDictionary(oldEntryValue, NewEntryValue);
            }
        }

        private static void SynEntryValueSingle(ValueSingle oldValueSingle, ValueSingle NewValueSingle)
        {
            if (oldValueSingle.SingleValue != null && NewValueSingle.SingleValue != null)     //新旧值都不为空
            {
                // When both sides have text, the new text replaces differing old text, and the
                // structured parts are never examined.
                if (string.Compare(oldValueSingle.SingleValue, NewValueSingle.SingleValue) != 0)
                {
                    oldValueSingle.SingleValue = NewValueSingle.SingleValue;
                    return;
                }
                return;
            }
            // Structured case: proceeds only when Type and Method are equal and the nested Singles
            // are equal; otherwise the old value stays as it is. This path dereferences the old
            // nested Single and both dictionary arrays, so they are expected to be present.
            if (oldValueSingle.ValueSingleType == NewValueSingle.ValueSingleType && oldValueSingle.ValueSingleMethod ==
                NewValueSingle.ValueSingleMethod && oldValueSingle.ValueSingleSig.Equals(NewValueSingle.ValueSingleSig))   //指定方法相同，数据类型相同，则同步数据
            {
                // Uses the same collect-then-append scheme as SynNewOptDataFile, applied to the
                // dictionaries nested inside the value.
                List<OptDictionary> listAdd = new List<OptDictionary>();
                foreach (OptDictionary iOptDic in NewValueSingle.ValueSingleDic)
                {
                    OptDictionary oldDic = oldValueSingle.GetOptDic(iOptDic.OptDictionaryName, iOptDic.OptDictionaryType);
                    if (oldDic == null)
                    {
                        listAdd.Add(iOptDic);
                        continue;
                    }
                    SynDictionaryData(oldDic, iOptDic);
                }

                if (listAdd.Count == 0)
                {
                    return;
                }
                int newLenth = oldValueSingle.ValueSingleDic.Length + listAdd.Count;
                int nIndex = oldValueSingle.ValueSingleDic.Length;

                var newDic = new OptDictionary[newLenth];
                Array.Copy(oldValueSingle.ValueSingleDic, newDic, nIndex);
                foreach (var oDic in listAdd)
                {
                    newDic[nIndex] = oDic;
                    ++nIndex;
                }

                oldValueSingle.ValueSingleDic = newDic;
            }
        }
        /// <summary>
        /// Union of array items by type and text. Example: old [a, b] and new [b, c] give [a, b,
        /// c]. New items are checked only against the old array, so a value that is repeated in the
        /// new array and absent from the old one is appended each time it appears.
        /// </summary>
        private static void SynEntryValueArray(ValueArray oldEntryValue, ValueArray NewEntryValue)
        {
            if (NewEntryValue.ValueArraySingles == null)
            {
                return;
            }
            if (oldEntryValue.ValueArraySingles == null)
            {
                oldEntryValue.ValueArraySingles = new KeySingle[0];
            }
            List<KeySingle> listAdd = new List<KeySingle>();
            foreach (KeySingle iSingle in NewEntryValue.ValueArraySingles)
            {
                if (!oldEntryValue.Exists(iSingle))
                {
                    listAdd.Add(iSingle);
                }
            }
            if (listAdd.Count == 0)
            {
                return;
            }
            int newLenth = oldEntryValue.ValueArraySingles.Length + listAdd.Count;
            int nIndex = oldEntryValue.ValueArraySingles.Length;
            var newSingle = new KeySingle[newLenth];
            Array.Copy(oldEntryValue.ValueArraySingles, newSingle, nIndex);
            foreach (var single in listAdd)
            {
                newSingle[nIndex] = single;
                ++nIndex;
            }

            oldEntryValue.ValueArraySingles = newSingle;
        }

        /// <summary>
        /// Same matching as SynNewOptDataFile, but over the dictionaries inside an entry value. An
        /// old value without dictionaries starts from an empty array and so receives every new one.
        /// </summary>
        private static void SynEntryValueDictionary(EntryValue oldEntryValue, EntryValue NewEntryValue)
        {
            if (oldEntryValue.EntryValueDic == null)
            {
                oldEntryValue.EntryValueDic = new OptDictionary[0];
            }
            List<OptDictionary> listAdd = new List<OptDictionary>();
            foreach (OptDictionary iOptDic in NewEntryValue.EntryValueDic)
            {
                OptDictionary oldDic = oldEntryValue.GetOptDic(iOptDic.OptDictionaryName, iOptDic.OptDictionaryType);
                if (oldDic == null)
                {
                    listAdd.Add(iOptDic);
                    continue;
                }
                SynDictionaryData(oldDic, iOptDic);
            }
            if (listAdd.Count > 0)
            {
                int newLenth = oldEntryValue.EntryValueDic.Length + listAdd.Count;
                int nIndex = oldEntryValue.EntryValueDic.Length;

                var newDic = new OptDictionary[newLenth];
                Array.Copy(oldEntryValue.EntryValueDic, newDic, nIndex);
                foreach (var oDic in listAdd)
                {
                    newDic[nIndex] = oDic;
                    ++nIndex;
                }

                oldEntryValue.EntryValueDic = newDic;
            }
        }
    }
}
