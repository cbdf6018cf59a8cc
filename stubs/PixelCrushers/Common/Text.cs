// Stand-in for Pixel Crushers' text types: StringField, StringAsset, TextTable (localized fields), SafeConvert.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers
{
    // A string; textTableFieldID is the field it was taken from in a text table (kept, used for ordering).
    [Serializable]
    public class StringField
    {
        public string text = string.Empty;
        public int textTableFieldID;

        public StringField() { }

        public StringField(string text)
        {
            this.text = text;
        }

        public string value
        {
            get { return text; }
            set { text = value; }
        }

        public override string ToString() => value;

        public static string GetStringValue(StringField stringField)
        {
            return stringField != null ? stringField.value : string.Empty;
        }

        public static bool IsNullOrEmpty(StringField stringField)
        {
            return stringField == null || string.IsNullOrEmpty(stringField.value);
        }
    }

    public class StringAsset : ScriptableObject
    {
        public string text;
    }

    // Localized texts: languages (the first is the default) and fields with one text per language.
    public class TextTable : ScriptableObject
    {
        [Serializable]
        public class Field
        {
            public string name;
            public List<string> texts = new List<string>();
        }

        public List<string> languages = new List<string>();
        public List<Field> fields = new List<Field>();

        public string[] GetLanguageNames() => languages.ToArray();

        public bool HasField(string fieldName) => fields.Exists(f => f.name == fieldName);

        // The language's text, else the default language's, else the field name itself.
        public string GetFieldTextForLanguage(string fieldName, string language)
        {
            return TextOf(fields.Find(f => f.name == fieldName), language) ?? fieldName;
        }

        private string TextOf(Field field, string language)
        {
            if (field == null) return null;
            int i = languages.IndexOf(language);
            if (i >= 0 && i < field.texts.Count && !string.IsNullOrEmpty(field.texts[i])) return field.texts[i];
            return field.texts.Count > 0 ? field.texts[0] : null;
        }
    }

    public static class SafeConvert
    {
        // Lenient: surrounding spaces allowed, anything unreadable gives 0.
        public static int ToInt(string s)
        {
            return int.TryParse(s?.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int i) ? i : 0;
        }
    }
}
