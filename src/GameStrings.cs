/*
 * Loads a per-language text resource of key=value lines into a dictionary and serves lookups by
 * key. Lookups can also fill <d=.../> placeholders from the fields of a passed object, using
 * reflection. Awake sets the singleton and loads English. LoadLanguage replaces the whole table
 * and the static culture for the chosen language. Lookups go through Get(), so they need Awake to
 * have run, and a missing key gives an empty string.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using UnityEngine;

public enum SupportedLanguages { english, french, italian, german, spanish, vietnamese }

public class GameStrings : MonoBehaviour {

	private static GameStrings m_instance;
	private	Dictionary<string,string> m_gameStrings;
	public List<SupportedLanguages> m_supportedLanguages;

	public SupportedLanguages m_language { get; private set; }
	public static CultureInfo m_cultureInfo { get; private set; }
	
	/// <summary>
	/// Markup for platform-specific text inside a line, such as &lt;platform d:Enter|m:Tap/&gt;;
	/// LoadLanguage resolves it.
	/// </summary>
	private static string m_platformTag = "<platform";
	private static string m_endTag		= "/>";
	private static string m_desktopTag	= "d:";
	private static string m_mobileTag	= "m:";
	private static string m_separator	= "|";
	
	private string StringsFile() {
		switch( m_language ) {
			case SupportedLanguages.english:	return "GameStrings";
			case SupportedLanguages.french:		return "GameStrings_fr";
			case SupportedLanguages.italian:	return "GameStrings_it";
			case SupportedLanguages.german:		return "GameStrings_de";
			case SupportedLanguages.spanish:	return "GameStrings_es";
			case SupportedLanguages.vietnamese:	return "GameStrings_vi";
			default: 							return "GameStrings";
		}
	}
	
	public static bool UseUnicodeFont() {
		SupportedLanguages currentLang = Get().m_language;

		switch( currentLang ) {
		case SupportedLanguages.english:	return false;
		case SupportedLanguages.french:		return false;
		case SupportedLanguages.italian:	return false;
		case SupportedLanguages.german:		return false;
		case SupportedLanguages.spanish:	return false;
		case SupportedLanguages.vietnamese:	return true;
		default: 							return false;
		}
	}

	void SetCulture() {

		switch( Get().m_language ) {
		case SupportedLanguages.english:
			m_cultureInfo = new CultureInfo("en-US");
			break;
		case SupportedLanguages.french:
			m_cultureInfo = new CultureInfo("fr-FR");
			break;
		case SupportedLanguages.italian:
			m_cultureInfo = new CultureInfo("it-IT");
			break;
		case SupportedLanguages.german:
			m_cultureInfo = new CultureInfo("de-DE");
			break;
		case SupportedLanguages.spanish:
			m_cultureInfo = new CultureInfo("es-ES");
			break;
		case SupportedLanguages.vietnamese:
			m_cultureInfo = new CultureInfo("vi-VN");
			break;
		}
	}

	/// <summary>
	/// Five names map to languages. Null or any other name, including a vietnamese one, falls back
	/// to english.
	/// </summary>
	public static SupportedLanguages GetLanguageFromSteamAPIName( string languageName ) {
		if( languageName != null ) {
			switch( languageName ) {
			case "english":
				return SupportedLanguages.english;
			case "french":
				return SupportedLanguages.french;
			case "german":
				return SupportedLanguages.german;
			case "italian":
				return SupportedLanguages.italian;
			case "spanish":
				return SupportedLanguages.spanish;
			}
		}

		return SupportedLanguages.english;
	}
	
	public static SupportedLanguages GetSystemLanguage() {
		
		switch( Application.systemLanguage ) {
		case SystemLanguage.English:
			return SupportedLanguages.english;
		case SystemLanguage.French:
			return SupportedLanguages.french;
		case SystemLanguage.German:
			return SupportedLanguages.german;
		case SystemLanguage.Italian:
			return SupportedLanguages.italian;
		case SystemLanguage.Spanish:
			return SupportedLanguages.spanish;
		default:
			return SupportedLanguages.english;
		}
	}
	
	public static string LanguageName( SupportedLanguages lang ) {
		return String( "Language/" + lang.ToString() );
	}

	private void Awake() {
		m_instance = this;

		LoadLanguage( SupportedLanguages.english );
	}
	
	public void LoadLanguage( SupportedLanguages lang ) {
		m_language = lang;
		
		SetCulture();
		
		TextAsset txt = UnityEngine.Resources.Load( StringsFile() ) as TextAsset;

		int len = m_endTag.Length;
		m_gameStrings = new Dictionary<string,string>();
		// Lines are split only on CRLF and blank lines are dropped, so the resource must use CRLF
		// line endings.
		foreach( string line in txt.text.Split( new string[]{ "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries ) ) 
		{
			string formattedString = line.Replace( "\\n", "\n" );
			formattedString = formattedString.Replace( "\\u00A9", "©" );
			formattedString = formattedString.Replace( "\\u2122", "™" );

			if( formattedString.Contains( m_platformTag ) ) {
				// Only the first platform tag in a line is resolved. Desktop example: in <platform
				// d:Enter|m:Tap/> the d: sits at 10, so startIndex is 12, the scan stops at the |
				// at 17, and the tag becomes Enter. On mobile, m: at 18 gives startIndex 20, the
				// scan stops at /> at 23, and the tag becomes Tap.
				int first = formattedString.IndexOf( m_platformTag );
				int last = formattedString.IndexOf( m_endTag, first ) + len;
				string tag = formattedString.Substring( first, last-first );

				string replacement = "";

				int startIndex = 0;
				int endIndex = 0;
				
				PlatformType platformType = GameSystem.GetPlatformType();
				switch( platformType ) {
				case PlatformType.desktop:
					startIndex = tag.IndexOf( m_desktopTag ) + m_desktopTag.Length;
					break;
				case PlatformType.mobile:
					startIndex = tag.IndexOf( m_mobileTag ) + m_mobileTag.Length;
					break;
				}
				
				for( int i=startIndex; i<tag.Length-1; i++ ) {
					if( tag.Substring( i, 1 ) == m_separator || tag.Substring( i, 2 ) == m_endTag ) {
						endIndex = i;
						break;
					}
				}
				
				// If no end is found, endIndex stays 0 and the tag is removed with nothing in its
				// place.
				if( startIndex > 0 && endIndex > 0 ) {
					replacement = tag.Substring( startIndex, endIndex - startIndex );
				}

				formattedString = formattedString.Replace( tag, replacement );
			}
			
			// The key is everything before the first =, and the value is everything after it, so
			// values may contain = themselves. A line without = is reported and skipped, and a
			// repeated key makes Dictionary.Add throw.
			int stringNameLength = formattedString.IndexOf( "=" );
			if( stringNameLength == -1 ) {
				print( "ERROR loading gamestring " + line );
			}
			else {
				m_gameStrings.Add( formattedString.Substring( 0, stringNameLength ), formattedString.Substring( stringNameLength+1 ) );
			}
		}
	}
	
	public static GameStrings Get() {
		return m_instance;
	}
	
	public static string String( string path ) {
		
		if( path == "" ) {
			return "";
		}
		
		Dictionary<string,string> strings = Get().m_gameStrings;
		if( strings.ContainsKey( path ) ) {
			// With the debug setting on, found strings are prefixed with [GS] and missing keys are
			// printed.
			if( GameSystem.Get().m_debugSettings.m_debugGameStrings ) {
				return "[GS]" + strings[path];
			}
			return strings[path];
		}
		
		if( GameSystem.Get().m_debugSettings.m_debugGameStrings ) {
			print( "ERROR GameString " + path + " does not exist." );
		}
		return "";
	}

	public static string String( string path, object obj ) {
		
		string str = String( path );
		
		if( str == "" ) {
			return "";
		}

		// "this isn't a <d=path.to.variable,5/> string."
		
		for( int c=0; c<str.Length; c++ ) {
			// Worked example: in <d=score.best,2/> the scan sets decimals to 2 at the comma and
			// lastIndex at the />. Two characters are cut for the comma and digit, which leaves
			// the path score.best. Its value is cut to the first 2 characters if longer, then
			// spliced in place of the whole tag.
			if( c+3 < str.Length ) {
				// (c) <d=
				if( str.Substring( c, 3 ) == "<d=" ) {
					// start at c+3, increment until (str,str+1) == "/>"
					
					int lastIndex = 0;
					int decimals = 0;
					
					for( int i=c+3; i<str.Length; i++ ) {
						
						if( str[i] == ',' ) {
							// Only the single character after the comma is read, so the count is 0
							// to 9. The cut of two characters below assumes exactly a comma plus
							// one digit.
							decimals = Util.IntParseFast( str[i+1].ToString() );
						}
						if( i+1 < str.Length ) {
							if( str.Substring( i, 2 ) == "/>" ) {
								lastIndex = i;
								break;
							}
						}
					}
					
					int sixCharTags = lastIndex;
					if( decimals > 0 ) {
						sixCharTags -= 2;
					}
					
					string varPath = str.Substring( c+3, sixCharTags-(c+3) );
					
					string val = ValueFromVariablePath( varPath, obj, path );
					if( decimals > 0 && val.Length > decimals ) {
						val = val.Substring( 0, decimals );
					}
					
					str = str.Substring( 0, c ) + val + str.Substring( lastIndex+2 );
					
					// Moves c to the last inserted character, so the loop's increment resumes
					// after the value and text inside it is not parsed as another tag.
					c += (val.Length-1);
				}
			}
		}
		
		return str;
		
		// "this isn't a 43 string."
	}

	private static string ValueFromVariablePath( string varPath, object obj, string gamestringPath ) {
		
		int dotIndex = -1;
		// Splits at the first dot and recurses on the field's value. So a.b.c reads public field
		// a, then b on that, then c, and c's value is returned with ToString. A missing field at
		// any step is printed and gives an empty string.
		for( int i=0; i<varPath.Length; i++ ) {
			if( varPath[i] == '.' ) {
				dotIndex = i;
				break;
			}
		}
		
		if( dotIndex > -1 ) {
			
			string firstPart = varPath.Substring( 0, dotIndex );
			string remainder = varPath.Substring( dotIndex+1 );

			FieldInfo info	 = obj.GetType().GetField( firstPart );
			if( info == null ) {
				print( "ERROR Could not find field " + firstPart + " on " + obj.GetType() + " while parsing string " + gamestringPath );
				return "";
			}

			object myObj = info.GetValue( obj );

			return ValueFromVariablePath( remainder, myObj, gamestringPath );
		}
		else {
			FieldInfo info	 = obj.GetType().GetField( varPath );
			if( info == null ) {
				print( "ERROR Could not find field " + varPath + " on " + obj.GetType() + " while parsing string " + gamestringPath );
				return "";
			}
			return info.GetValue( obj ).ToString();
		}
	}
}
