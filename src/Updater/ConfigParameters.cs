/*
 * Holds a fixed table of named settings, each with a type and a default, loads them from an
 * INI-style file through the Win32 private-profile functions, and writes them out by filling
 * placeholders in an embedded template. The constructor gives every key a null current value, so
 * loadParameters or resetParameters must run before values are read or saveParameters is called.
 * Lookups by key pass a plain string to ArrayList.IndexOf, which works because the nested
 * parameter type's Equals accepts a key name as well as another parameter.
 */
using System;
using System.Text;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Updater
{
	internal class ConfigParameters
	{
		/// <summary>
		/// Section name passed to every private-profile call.
		/// </summary>
		private string appName;
		private string filePath;
		private readonly ArrayList parameterList = new ArrayList();

		public ConfigParameters(string filePath, string appName)
		{
			this.filePath = filePath;
			this.appName = appName;

			// Each entry starts with a null Value; the last argument is the default used when the
			// file lacks the key and by reset.
			this.parameterList.Add(new ConfigParameter("WndMode", typeof(bool), null, true));
			this.parameterList.Add(new ConfigParameter("WindowBorder", typeof(bool), null, true));
			this.parameterList.Add(new ConfigParameter("AspectBorder", typeof(bool), null, false));
			this.parameterList.Add(new ConfigParameter("DisplaySize", typeof(int), null, 0));
			this.parameterList.Add(new ConfigParameter("FPS", typeof(int), null, 3));
			this.parameterList.Add(new ConfigParameter("Language", typeof(int), null, 0));
			this.parameterList.Add(new ConfigParameter("ReplaySave", typeof(int), null, 2));
			this.parameterList.Add(new ConfigParameter("EnableBGM", typeof(bool), null, true));
			this.parameterList.Add(new ConfigParameter("BGMVolume", typeof(int), null, 85));
			this.parameterList.Add(new ConfigParameter("EnableSE", typeof(bool), null, true));
			this.parameterList.Add(new ConfigParameter("SEVolume", typeof(int), null, 85));
			this.parameterList.Add(new ConfigParameter("EnableFog", typeof(bool), null, true));
			this.parameterList.Add(new ConfigParameter("ShowHitRect", typeof(bool), null, false));
			this.parameterList.Add(new ConfigParameter("ScoreName", typeof(string), null, "RefRain"));
			this.parameterList.Add(new ConfigParameter("EnableTwitter", typeof(bool), null, false));
			this.parameterList.Add(new ConfigParameter("TwitterHighscoreOnly", typeof(bool), null, false));
			this.parameterList.Add(new ConfigParameter("ShowAllMusic", typeof(bool), null, false));
			this.parameterList.Add(new ConfigParameter("EnableAutoUpdate", typeof(bool), null, true));
			this.parameterList.Add(new ConfigParameter("EnableUpdateConfirm", typeof(bool), null, true));
			this.parameterList.Add(new ConfigParameter("AutoShift", typeof(bool), null, false));
			this.parameterList.Add(new ConfigParameter("JoystickID", typeof(int), null, 0));
			this.parameterList.Add(new ConfigParameter("Button_Z", typeof(int), null, 4));
			this.parameterList.Add(new ConfigParameter("Button_X", typeof(int), null, 3));
			this.parameterList.Add(new ConfigParameter("Button_C", typeof(int), null, 1));
			this.parameterList.Add(new ConfigParameter("Button_Rapid", typeof(int), null, 5));
			this.parameterList.Add(new ConfigParameter("Button_Slow", typeof(int), null, 8));
			this.parameterList.Add(new ConfigParameter("Button_Exit", typeof(int), null, 9));
		}

		public void loadParameters()
		{
			foreach (ConfigParameter param in this.parameterList)
			{
				// Each parameter reads its own key from the same file and section, using its
				// default when the key is absent.
				param.load(this.filePath, this.appName);
			}
		}

		public void saveParameters()
		{
			// The Language value indexes this array, so it must be 0 or 1: 0 picks the first
			// template, 1 the _en one.
			string[] configTemplate = { "Config.Template.txt", "Config.Template_en.txt" };
			int lang = (int)this.getParameter("Language");
			Assembly myAssembly = Assembly.GetExecutingAssembly();
			// The template is an embedded manifest resource decoded as Shift_JIS, and the output
			// is written with the same encoding.
			System.IO.StreamReader sr = new System.IO.StreamReader(myAssembly.GetManifestResourceStream(configTemplate[lang]), Encoding.GetEncoding("Shift_JIS"));
			string buffer = sr.ReadToEnd();
			sr.Close();
			foreach (ConfigParameter param in this.parameterList)
			{
				// A null Value here makes GetType throw, which is why values must be loaded or
				// reset first.
				object value = param.Value;
				if (param.Value.GetType() == typeof(bool))
				{
					// Booleans are written as on/off; load reads these back because it accepts
					// "on" as well as "true".
					value = ((bool)param.Value) ? "on" : "off";
				}
				// The doubled braces yield literal braces, so for FPS with value 3 the placeholder
				// %{FPS} becomes the line "FPS = 3". Placeholders with no matching key stay as
				// written, and keys with no placeholder are not written.
				buffer = buffer.Replace(string.Format("%{{{0}}}", param.KeyName), string.Format("{0} = {1}", param.KeyName, value));
			}
			{
				// Output goes to config.txt in the current working directory, replacing its
				// contents, not to filePath.
				System.IO.StreamWriter sw = new System.IO.StreamWriter("config.txt", false, Encoding.GetEncoding("Shift_JIS"));
				sw.Write(buffer);
				sw.Flush();
				sw.Close();
			}
		}

		public void resetParameters()
		{
			foreach (ConfigParameter param in this.parameterList)
			{
				param.reset();
			}
		}

		public object getParameter(string keyName)
		{
			// ArrayList.IndexOf calls each element's Equals with the key string, and
			// ConfigParameter.Equals compares it to keyName; an unknown key returns null, the same
			// result as a key that has not been loaded.
			int index = this.parameterList.IndexOf(keyName);
			if (index == -1)
				return null;
			ConfigParameter param = (ConfigParameter)(this.parameterList[index]);
			return param.Value;
		}

		public object getDefault(string keyName)
		{
			int index = this.parameterList.IndexOf(keyName);
			if (index == -1)
				return null;
			ConfigParameter param = (ConfigParameter)(this.parameterList[index]);
			return param.DefaultValue;
		}

		public void setParameter(string keyName, object value)
		{
			// An unknown key is ignored, and the value is stored without checking it against the
			// parameter's type.
			int index = this.parameterList.IndexOf(keyName);
			if (index == -1)
				return;
			ConfigParameter param = (ConfigParameter)(this.parameterList[index]);
			param.Value = value;
		}

		/// <summary>
		/// One setting: its key, declared type, current value and default, plus the read and write
		/// logic for that type.
		/// </summary>
		private class ConfigParameter
		{
			[DllImport("KERNEL32.DLL")]
			private static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);

			[DllImport("KERNEL32.DLL")]
			private static extern uint GetPrivateProfileInt(string lpAppName, string lpKeyName, int nDefault, string lpFileName);

			[DllImport("KERNEL32.DLL")]
			private static extern uint WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

			private string keyName;
			private readonly Type type;
			private object value;
			private readonly object defaultValue;

			public object Value
			{
				get
				{
					return this.value;
				}
				set
				{
					this.value = value;
				}
			}

			public string KeyName
			{
				get
				{
					return this.keyName;
				}
				set
				{
					this.keyName = value;
				}
			}

			public object DefaultValue
			{
				get
				{
					return this.defaultValue;
				}
			}

			public ConfigParameter(string keyName, Type type, object value, object defaultValue)
			{
				this.keyName = keyName;
				this.type = type;
				this.value = value;
				this.defaultValue = defaultValue;
			}

			public void load(string filePath, string appName)
			{
				// The declared type picks the branch; a type other than string, int or bool leaves
				// the value unchanged.
				if (this.type == typeof(string))
				{
					StringBuilder buffer = new StringBuilder(256);
					// The 256-character buffer limits the returned text, so longer entries come
					// back truncated.
					GetPrivateProfileString(appName, this.keyName, (string)this.defaultValue, buffer, 256, filePath);
					this.value = buffer.ToString();
				}
				if (this.type == typeof(int))
				{
					// GetPrivateProfileInt returns the default when the key is missing; its
					// unsigned result is cast back to int.
					this.value = (int)GetPrivateProfileInt(appName, this.keyName, (int)this.defaultValue, filePath);
				}
				if (this.type == typeof(bool))
				{
					StringBuilder buffer = new StringBuilder(256);
					GetPrivateProfileString(appName, this.keyName, ((bool)this.defaultValue) ? "true" : "false", buffer, 256, filePath);
					// After lower-casing, only "true" or "on" count as true, so "off", "1" or any
					// other text gives false.
					string reg = buffer.ToString().ToLower();
					this.value = reg == "true" || reg == "on";
				}
			}

			public void save(string filePath, string appName)
			{
				string value = "";
				if (this.type == typeof(string))
				{
					value = (string)this.value;
				}
				if (this.type == typeof(int))
				{
					value = string.Format("{0}", this.value);
				}
				if (this.type == typeof(bool))
				{
					// Unlike saveParameters, this path writes booleans as true/false.
					value = ((bool)this.value) ? "true" : "false";
				}
				// WritePrivateProfileString returns zero on failure, which is turned into an
				// exception.
				if (WritePrivateProfileString(appName, this.keyName, value, filePath) == 0)
				{
					throw new System.Exception();
				}
			}

			public void reset()
			{
				this.value = this.defaultValue;
			}

			public override bool Equals(object obj)
			{
				// Any argument that is neither a parameter nor a string is compared as an empty
				// string, which matches no registered key.
				string value = "";
				if (obj is ConfigParameter)
				{
					value = (obj as ConfigParameter).keyName;
				}
				if (obj is string)
				{
					value = obj as string;
				}
				return this.keyName == value;
			}

			public override int GetHashCode()
			{
				// Hashes on keyName so that parameters equal by Equals share a hash code.
				return this.keyName.GetHashCode();
			}
		}
	}
}
