using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters;
using System.Security.Cryptography;
using System.Diagnostics;

namespace Solmevel
{
    public abstract class FileSettings : DataEntity
    {
        public static string Serialize(Dictionary<string, object> dic)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (dic.Count > 0)
            {
                string empty = dic.Last().Key;
                foreach (KeyValuePair<string, object> item in dic)
                    if (item.Key == empty) stringBuilder.Append(item.Key).Append("=").Append(item.Value);
                    else stringBuilder.Append(item.Key).Append("=").Append(item.Value).AppendLine();
            }
            return stringBuilder.ToString();
        }
        public static Dictionary<string, object> Deserialize(string s)
        {
            StringReader stringReader = new StringReader(s);
            string record = stringReader.ReadLine();
            Dictionary<string, object> dic = new Dictionary<string, object>();
            while (record != null)
            {
                string[] valuePairs = record.Split(new[] { '=' }, 2);
                dic.Add(valuePairs[0], valuePairs[1]);
                record = stringReader.ReadLine();
            }
            return dic;
        }


        private string prvFile;
        private SerializationType prvSerializationType;
        private BinaryFormatter prvBinaryFormatter;
        private Dictionary<string, DefaultAttribute> prvDefaultValues;
        private List<string> prvIgnoredProperties;

        public FileSettings()
        {
            prvBinaryFormatter = new BinaryFormatter();
            prvIgnoredProperties = new List<string>();
            prvDefaultValues = new Dictionary<string, DefaultAttribute>();

            String prnIniFile;
            Dictionary<string, PropertyInfo> properties = GetProperties();
            foreach (PropertyInfo prop in properties.Values)
            {
                object[] attrs = prop.GetCustomAttributes(true);
                if (attrs.Length > 0)
                    if (attrs[0] is IgnoreSavingAttribute)
                        prvIgnoredProperties.Add(prop.Name);
                    else
                        if (attrs[0] is DefaultAttribute)
                        {
                            DefaultAttribute dAttr = (DefaultAttribute)attrs[0];
                            dAttr.Prepare(prop.PropertyType);
                            prvDefaultValues.Add(prop.Name, dAttr);
                        }
            }
            Type type = GetType();
            object[] atr = type.GetCustomAttributes(typeof(IniFileAttribute), true);
            if (atr.Length == 0)
                prnIniFile = AppDomain.CurrentDomain.FriendlyName;
            else
                prnIniFile = ((IniFileAttribute)atr[0]).FileName;

            atr = type.GetCustomAttributes(typeof(UserDependentAttribute), true);
            if (atr.Length == 0)
                prnIniFile = AppDomain.CurrentDomain.BaseDirectory + prnIniFile + ".ini";
            else
                prnIniFile = ((UserDependentAttribute)atr[0]).GetFullPath(prnIniFile);
            prvFile = prnIniFile;

            atr = type.GetCustomAttributes(typeof(SerializationAttribute), true);
            if (atr.Length > 0)
                prvSerializationType = ((SerializationAttribute)atr[0]).SerializationType;
        }

        protected bool IsLoading { get; private set; }

        virtual public void SaveData()
        {
            if (prvFile.Contains(@"\"))
                Directory.CreateDirectory(prvFile.Substring(0, prvFile.LastIndexOf(@"\")));
            using (FileStream fs = new FileStream(prvFile, FileMode.Create, FileAccess.Write, FileShare.None))
                SaveData(fs);
        }
        virtual public void SaveData(Stream stream)
        {
            Dictionary<string, object> dic = (from n in this
                                              where !prvIgnoredProperties.Any(m => m == n)
                                              select n).ToDictionary(n => n, n => this[n]);
            switch (prvSerializationType)
            {
                case SerializationType.Text:
                    byte[] b = Encoding.Unicode.GetBytes(Serialize(dic));
                    stream.Write(b, 0, b.Length);
                    break;
                case SerializationType.Binary:
                    prvBinaryFormatter.Serialize(stream, dic);
                    break;
                case SerializationType.Encrypted:
                    DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();
                    desCrypto.KeySize = 64;
                    desCrypto.GenerateIV();
                    desCrypto.GenerateKey();
                    stream.Write(desCrypto.IV, 0, 8);
                    stream.Write(desCrypto.Key, 0, 8);
                    using (CryptoStream cs = new CryptoStream(stream, desCrypto.CreateEncryptor(), CryptoStreamMode.Write))
                        prvBinaryFormatter.Serialize(cs, dic);
                    break;
            }
        }
        virtual protected void Initialize(string propertyName, object value) { }
        virtual public void LoadData()
        {
            if (File.Exists(prvFile))
                using (FileStream fs = new FileStream(prvFile, FileMode.Open, FileAccess.Read, FileShare.None))
                    LoadData(fs);
            else
                LoadData(null);

        }
        virtual public void LoadData(Stream stream)
        {
            Dictionary<string, object> dic = null;
            if (stream != null)
                switch (prvSerializationType)
                {
                    case SerializationType.Text:
                        byte[] buffer = new byte[stream.Length];
                        stream.Read(buffer, 0, buffer.Length);
                        dic = Deserialize(Encoding.Unicode.GetString(buffer));
                        break;
                    case SerializationType.Binary:
                        dic = (Dictionary<string, object>)prvBinaryFormatter.Deserialize(stream);
                        break;
                    case SerializationType.Encrypted:
                        DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();
                        desCrypto.KeySize = 64;
                        buffer = new byte[8];
                        stream.Read(buffer, 0, 8);
                        desCrypto.IV = buffer;
                        buffer = new byte[8];
                        stream.Read(buffer, 0, 8);
                        desCrypto.Key = buffer;
                        using (CryptoStream cs = new CryptoStream(stream, desCrypto.CreateDecryptor(), CryptoStreamMode.Read))
                            dic = (Dictionary<string, object>)prvBinaryFormatter.Deserialize(cs);
                        break;
                }
            if (dic == null)
                dic = (from n in prvDefaultValues
                       select new
                       {
                           n.Key,
                           Value = n.Value.GetValue()
                       }).ToDictionary(n => n.Key, m => { Initialize(m.Key, m.Value); return m.Value; });
            else
            {
                Dictionary<string, PropertyInfo> properties = GetProperties();

                List<string> tmp = (from n in dic.Keys
                                    where !properties.ContainsKey(n)
                                    select n).ToList();
                foreach (string i in tmp)
                    dic.Remove(i);

                foreach (PropertyInfo prop in properties.Values)
                    if (!dic.ContainsKey(prop.Name))
                        if (prvDefaultValues.ContainsKey(prop.Name))
                        {
                            DefaultAttribute def = prvDefaultValues[prop.Name];
                            object value = def.GetValue();
                            Initialize(prop.Name, value);
                            dic.Add(prop.Name, value);
                        }
                        else
                            if (!prvIgnoredProperties.Any(n => n == prop.Name))
                            {
                                object defaultValue = null;
                                if (prop.PropertyType.IsValueType)
                                    defaultValue = Activator.CreateInstance(prop.PropertyType);
                                dic.Add(prop.Name, defaultValue);
                            }

            }
            IsLoading = true;
            foreach (string key in dic.Keys)
                this[key] = dic[key];
            IsLoading = false;
        }

        protected sealed override DataEntity CreateInstance()
        {
            throw new NotSupportedException();
        }
    }

    [Obsolete("Use FileSettings Instead")]
    public class ApplicationInitialization
    {
        private static object SyncObject = new object();
        private static List<String> SyncObjects = new List<string>();

        private Dictionary<string, string> prvList;
        private string prvFile;
        private bool prvOnline, prvHasChanged;

        private BinaryFormatter prvBinaryFormatter;
        private SerializationType prvSerializationType;
        private Type prvType;
        public static string Serialize(Dictionary<string, string> dic)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (dic.Count > 0)
            {
                string empty = dic.Last().Key;
                foreach (KeyValuePair<string, string> item in dic)
                    if (item.Key == empty) stringBuilder.Append(item.Key).Append("=").Append(item.Value);
                    else stringBuilder.Append(item.Key).Append("=").Append(item.Value).AppendLine();
            }
            return stringBuilder.ToString();
        }
        public static Dictionary<string, string> Deserialize(string s)
        {
            StringReader stringReader = new StringReader(s);
            string record = stringReader.ReadLine();
            Dictionary<string, string> dic = new Dictionary<string, string>();
            while (record != null)
            {
                string[] valuePairs = record.Split(new[] { '=' }, 2);
                dic.Add(valuePairs[0], valuePairs[1]);
                record = stringReader.ReadLine();
            }
            return dic;
        }
        protected ApplicationInitialization() : this(false) { }

        protected ApplicationInitialization(bool online)
        {
            bool exists = false;
            string prnIniFile;
            lock (SyncObject)
            {
                Type type = GetType();
                prvType = type;
                object[] atr = type.GetCustomAttributes(typeof(IniFileAttribute), true);
                if (atr.Length == 0)
                    prnIniFile = AppDomain.CurrentDomain.FriendlyName;
                else
                    prnIniFile = ((IniFileAttribute)atr[0]).FileName;

                atr = type.GetCustomAttributes(typeof(UserDependentAttribute), true);
                if (atr.Length == 0)
                    prnIniFile += ".ini";
                else
                    prnIniFile = ((UserDependentAttribute)atr[0]).GetFullPath(prnIniFile);
                this.prvFile = prnIniFile;

                atr = type.GetCustomAttributes(typeof(SerializationAttribute), true);
                if (atr.Length > 0)
                    prvSerializationType = ((SerializationAttribute)atr[0]).SerializationType;

                if (SyncObjects.Contains(prvFile))
                    exists = true;
                else
                    SyncObjects.Add(prvFile);
            }
            if (exists)
                throw new Exception("Another instance of this class already exists.");

            prvBinaryFormatter = new BinaryFormatter();
            this.prvOnline = online;
            if (!online)
                LoadData();
        }

        public void SaveData()
        {
            if (prvOnline || prvHasChanged)
            {
                if (prvFile.Contains(@"\"))
                    Directory.CreateDirectory(prvFile.Substring(0, prvFile.LastIndexOf(@"\")));
                using (FileStream fs = new FileStream(prvFile, FileMode.Create, FileAccess.Write, FileShare.None))
                    switch (prvSerializationType)
                    {
                        case SerializationType.Text:
                            byte[] b = Encoding.Unicode.GetBytes(Serialize(prvList));
                            fs.Write(b, 0, b.Length);
                            break;
                        case SerializationType.Binary:
                            prvBinaryFormatter.Serialize(fs, prvList);
                            break;
                        case SerializationType.Encrypted:
                            DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();
                            desCrypto.KeySize = 64;
                            desCrypto.GenerateIV();
                            desCrypto.GenerateKey();
                            fs.Write(desCrypto.IV, 0, 8);
                            fs.Write(desCrypto.Key, 0, 8);
                            using (CryptoStream cs = new CryptoStream(fs, desCrypto.CreateEncryptor(), CryptoStreamMode.Write))
                                prvBinaryFormatter.Serialize(cs, prvList);
                            break;
                    }
            }
        }

        public void LoadData()
        {
            prvList = null;
            if (File.Exists(prvFile))
                using (FileStream fs = new FileStream(prvFile, FileMode.Open, FileAccess.Read, FileShare.None))
                    switch (prvSerializationType)
                    {
                        case SerializationType.Text:
                            byte[] buffer = new byte[fs.Length];
                            fs.Read(buffer, 0, buffer.Length);
                            prvList = Deserialize(Encoding.Unicode.GetString(buffer));
                            break;
                        case SerializationType.Binary:
                            prvList = (Dictionary<string, string>)prvBinaryFormatter.Deserialize(fs);
                            break;
                        case SerializationType.Encrypted:
                            DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();
                            desCrypto.KeySize = 64;
                            buffer = new byte[8];
                            fs.Read(buffer, 0, 8);
                            desCrypto.IV = buffer;
                            buffer = new byte[8];
                            fs.Read(buffer, 0, 8);
                            desCrypto.Key = buffer;
                            using (CryptoStream cs = new CryptoStream(fs, desCrypto.CreateDecryptor(), CryptoStreamMode.Read))
                                prvList = (Dictionary<string, string>)prvBinaryFormatter.Deserialize(cs);
                            break;
                    }
            PropertyInfo[] properties = prvType.GetProperties();

            if (prvList == null)
                prvList = new Dictionary<string, string>();

            List<string> tmp = (from n in prvList
                                where !properties.Any(m => m.Name == n.Key)
                                select n.Key).ToList();
            foreach (string i in tmp)
            {
                prvList.Remove(i);
                prvHasChanged = true;
            }

            foreach (PropertyInfo prop in properties)
                if (!prvList.ContainsKey(prop.Name))
                {
                    object[] atrDef = prop.GetCustomAttributes(typeof(DefaultAttribute), true);
                    if (atrDef.Length == 0)
                        prvList.Add(prop.Name, "");
                    else
                    {
                        DefaultAttribute d = (DefaultAttribute)atrDef[0];
                        d.Prepare(prop.PropertyType);
                        prvList.Add(prop.Name, d.GetValue().ToString());
                    }
                    prvHasChanged = true;
                }
        }
        private void SetValue(string key, string value)
        {
            if (prvList[key] != value)
            {
                prvList[key] = value;
                if (prvOnline)
                    SaveData();
                else
                    prvHasChanged = true;
            }
        }
        private string GetValue(string key)
        {
            string result = null;
            if (prvList.ContainsKey(key))
                result = prvList[key];
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetValue(string value)
        {
            StackFrame frame = new StackFrame(1);
            System.Reflection.MethodBase method = frame.GetMethod();
            string name = method.Name.Split('_')[1];
            SetValue(name, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string GetValue()
        {
            StackFrame frame = new StackFrame(1);
            System.Reflection.MethodBase method = frame.GetMethod();
            string name = method.Name.Split('_')[1];
            return GetValue(name);
        }
        public void Rebuild()
        {
            lock (this)
            {
                prvList.Clear();
                PropertyInfo[] properties = prvType.GetProperties();
                foreach (PropertyInfo prop in properties)
                {
                    object[] atrDef = prop.GetCustomAttributes(typeof(DefaultAttribute), true);
                    if (atrDef.Length == 0)
                        prvList.Add(prop.Name, "");
                    else
                    {
                        DefaultAttribute d = (DefaultAttribute)atrDef[0];
                        d.Prepare(prop.PropertyType);
                        prvList.Add(prop.Name, d.GetValue().ToString());
                    }
                    prvHasChanged = true;
                }
            }
        }
    }
}
