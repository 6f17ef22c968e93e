// Stand-in for UnityEngine.ScriptableObject (data objects made with CreateInstance or loaded from Resources)
// and UnityEngine.TextAsset (a text or binary file from Resources).
using System;
using System.Text;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Cloner.Construct(type);
            instance.name = "";
            return instance;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;
        private string m_Text;

        public TextAsset() : this("") { }

        public TextAsset(string text)
        {
            m_Text = text ?? "";
            m_Bytes = Encoding.UTF8.GetBytes(m_Text);
        }

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public string text => m_Text ??= m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF
            ? Encoding.UTF8.GetString(m_Bytes, 3, m_Bytes.Length - 3)
            : Encoding.UTF8.GetString(m_Bytes);

        public override string ToString() => text;
    }
}
