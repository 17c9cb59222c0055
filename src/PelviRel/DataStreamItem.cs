using System;
using System.Windows.Forms;

namespace PelviRel
{
    /// <summary>
    /// A named list of string values read by position. Each typed getter parses on every call. A
    /// missing index throws ArgumentOutOfRangeException. Text the type's Parse rejects also throws,
    /// for example GetInt on "12a" or GetBool on "1", since bool.Parse takes only "True" or "False"
    /// in any case. The multi-ref Get overloads fill their arguments in order from index 0 and
    /// write through ref at once. With two stored values, Get(ref a, ref b, ref c) therefore sets a
    /// and b before throwing on c. The array overloads fill the caller's array and allocate
    /// nothing. That array must hold at least mValues.Count elements, and elements past that keep
    /// their old contents. Before parsing with the current culture, GetFloat and GetDouble rewrite
    /// the stored string, turning every "." and "," into DataStream.mDecimalSeparator. Later
    /// GetString calls then return the rewritten text, and "1.5" and "1,5" end up as the same
    /// string. The base Get(string) always returns null, and only a group looks up children.
    /// </summary>
    public class DataStreamItem
    {
        /// <summary>
        /// Nazwa
        /// </summary>
        public string mName;

        /// <summary>
        /// Wartości
        /// </summary>
        public System.Collections.Generic.List<string> mValues;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public DataStreamItem()
        {
            // mName stays null here. Both constructors create mValues, so getters meet an empty
            // list rather than a null one, and any read on it throws.
            mValues = new System.Collections.Generic.List<string>();
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="name">Nazwa</param>
        public DataStreamItem(string name)
        {
            mName = name;
            mValues = new System.Collections.Generic.List<string>();
        }

        /// <summary>
        /// Pobierz element
        /// </summary>
        /// <param name="name">Nazwa</param>
        public virtual DataStreamItem Get(string name) { return null; }

        /// <summary>
        /// Ustaw
        /// </summary>
        /// <param name="value">Wynik</param>
        public void Get(ref string value) { value = GetString(0); }

        /// <summary>
        /// Ustaw
        /// </summary>
        /// <param name="value1">Wynik</param>
        /// <param name="value2">Wynik</param>
        public void Get(ref string value1, ref string value2) { value1 = GetString(0); value2 = GetString(1); }

        /// <summary>
        /// Ustaw
        /// </summary>
        /// <param name="value">Wynik</param>
        public void Get(ref bool value) { value = GetBool(0); }

        /// <summary>
        /// Ustaw
        /// </summary>
        /// <param name="value1">Wynik</param>
        /// <param name="value2">Wynik</param>
        public void Get(ref bool value1, ref bool value2) { value1 = GetBool(0); value2 = GetBool(1); }

        /// <summary>
        /// Ustaw
        /// </summary>
        /// <param name="value">Wynik</param>
        public void Get(ref int value) { value = GetInt(0); }

        /// <summary>
        /// Ustaw
        /// </summary>
        /// <param name="value1">Wynik</param>
        /// <param name="value2">Wynik</param>
        public void Get(ref int value1, ref int value2) { value1 = GetInt(0); value2 = GetInt(1); }

        /// <summary>
        /// Ustaw
        /// </summary>
        /// <param name="value1">Wynik</param>
        /// <param name="value2">Wynik</param>
        /// <param name="value3">Wynik</param>
        public void Get(ref int value1, ref int value2, ref int value3) { value1 = GetInt(0); value2 = GetInt(1); value3 = GetInt(2); }

        /// <summary>
        /// Ustaw
        /// </summary>
        /// <param name="value1">Wynik</param>
        /// <param name="value2">Wynik</param>
        /// <param name="value3">Wynik</param>
        /// <param name="value4">Wynik</param>
        public void Get(ref int value1, ref int value2, ref int value3, ref int value4) { value1 = GetInt(0); value2 = GetInt(1); value3 = GetInt(2); value4 = GetInt(3); }

        /// <summary>
        /// Ustaw
        /// </summary>
        /// <param name="value">Wynik</param>
        public void Get(ref uint value) { value = GetUInt(0); }

        /// <summary>
        /// Ustaw
        /// </summary>
        /// <param name="value">Wynik</param>
        public void Get(ref float value) { value = GetFloat(0); }

        /// <summary>
        /// Ustaw
        /// </summary>
        /// <param name="value1">Wynik</param>
        /// <param name="value2">Wynik</param>
        public void Get(ref float value1, ref float value2) { value1 = GetFloat(0); value2 = GetFloat(1); }

        /// <summary>
        /// Ustaw
        /// </summary>
        /// <param name="value1">Wynik</param>
        /// <param name="value2">Wynik</param>
        /// <param name="value3">Wynik</param>
        public void Get(ref float value1, ref float value2, ref float value3) { value1 = GetFloat(0); value2 = GetFloat(1); value3 = GetFloat(2); }

        /// <summary>
        /// Ustaw
        /// </summary>
        /// <param name="value1">Wynik</param>
        /// <param name="value2">Wynik</param>
        /// <param name="value3">Wynik</param>
        /// <param name="value4">Wynik</param>
        public void Get(ref float value1, ref float value2, ref float value3, ref float value4) { value1 = GetFloat(0); value2 = GetFloat(1); value3 = GetFloat(2); value4 = GetFloat(3); }

        /// <summary>
        /// Ustaw
        /// </summary>
        /// <param name="value">Wynik</param>
        public void Get(ref double value) { value = GetDouble(0); }

        /// <summary>
        /// Ustaw
        /// </summary>
        /// <param name="value">Wynik</param>
        public void Get(ref int[] value) { for (int i = 0; i < mValues.Count; i++)  value[i] = GetInt(i); }

        /// <summary>
        /// Ustaw
        /// </summary>
        /// <param name="value">Wynik</param>
        public void Get(ref float[] value) { for (int i = 0; i < mValues.Count; i++)  value[i] = GetFloat(i); }

        /// <summary>
        /// Ustaw
        /// </summary>
        /// <param name="value">Wynik</param>
        public void Get(ref double[] value) { for (int i = 0; i < mValues.Count; i++)  value[i] = GetDouble(i); }

        /// <summary>
        /// Pobierz dane
        /// </summary>
        /// <returns>Zwraca dane</returns>
        public string GetString() { return mValues[0]; }

        /// <summary>
        /// Pobierz dane
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>Zwraca dane</returns>
        public string GetString(int index) { return mValues[index]; }

        /// <summary>
        /// Pobierz dane
        /// </summary>
        /// <returns>Zwraca dane</returns>
        public int GetInt() { return int.Parse(mValues[0]); }

        /// <summary>
        /// Pobierz dane
        /// </summary>
        /// <param name="index">Indeks</param>
        /// <returns>Zwraca dane</returns>
        public int GetInt(int index) { return int.Parse(mValues[index]); }

        /// <summary>
        /// Pobierz dane
        /// </summary>
        /// <param name="index">Indeks</param>
        /// <returns>Zwraca dane</returns>
        public uint GetUInt(int index) { return uint.Parse(mValues[index]); }

        /// <summary>
        /// Pobierz dane
        /// </summary>
        /// <returns>Zwraca dane</returns>
        public long GetLong() { return long.Parse(mValues[0]); }

        /// <summary>
        /// Pobierz dane
        /// </summary>
        /// <returns>Zwraca dane</returns>
        public float GetFloat(int index) { mValues[index] = mValues[index].Replace(".", DataStream.mDecimalSeparator); mValues[index] = mValues[index].Replace(",", DataStream.mDecimalSeparator); return float.Parse(mValues[index]); }

        /// <summary>
        /// Pobierz dane
        /// </summary>
        /// <returns>Zwraca dane</returns>
        public double GetDouble(int index) { mValues[index] = mValues[index].Replace(".", DataStream.mDecimalSeparator); mValues[index] = mValues[index].Replace(",", DataStream.mDecimalSeparator); return double.Parse(mValues[index]); }

        /// <summary>
        /// Pobierz dane
        /// </summary>
        /// <param name="index">Indeks</param>
        /// <returns>Zwraca dane</returns>
        public bool GetBool(int index) { return bool.Parse(mValues[index]); }

        /// <summary>
        /// Pobierz dane
        /// </summary>
        /// <returns>Zwraca dane</returns>
        public bool GetBool() { return bool.Parse(mValues[0]); }
    }

    /// <summary>
    /// Dane z systemu
    /// </summary>
    public class DataStreamGroup : DataStreamItem
    {
        /// <summary>
        /// Rodzic
        /// </summary>
        public DataStreamGroup mParent;

        /// <summary>
        /// Pozycja
        /// </summary>
        public System.Collections.Generic.List<DataStreamItem> mItems = new System.Collections.Generic.List<DataStreamItem>();

        /// <summary>
        /// Konstruktor
        /// </summary>
        public DataStreamGroup() : base() { }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="name">Nazwa</param>
        public DataStreamGroup(string name, DataStreamGroup parent)
        {
            // The parameterless base constructor runs first, so mValues exists even though a group
            // keeps its children in mItems. Get(string) returns the first child with an equal
            // name, so later duplicates are never found, and it returns null when none matches.
            mName = name;
            // A null parent marks a root group.
            mParent = parent;
        }

        /// <summary>
        /// Pobierz element
        /// </summary>
        /// <param name="name">Nazwa</param>
        public override DataStreamItem Get(string name) { foreach (DataStreamItem item in mItems) if (item.mName == name) return item; return null; }
    }
}
