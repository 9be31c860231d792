/*
 * Applies a per-language bitmap font, size scale, spacing and label effect to a UILabel, and can
 * also fill the label with localised text. On awake it records the label's original spacing and
 * effect. _onLanguageChange runs on init, on enable after the language changed while disabled, and
 * on each ConfigManager.LanguageChange event. It reads the first language repository row and asks
 * ResourceManager to load the named font. _doneLoadFont then applies the settings and calls
 * _setText. When the row has no font key, only the text is set.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;

/// <summary>
/// This class is responsible for determining what kind of font are in used as the label's font
/// The usage has been simplified by using repository where the key is beign queried to determine the bitmap font to be in used
/// </summary>
public class UIActionFontChooser : UIAction
{
	/// <summary>
	/// Chooses the shape of _getLocalisationParameters' result: true gives an object array of the
	/// first placeholder's first character and a list of value strings; false gives a dictionary
	/// keyed by placeholder.
	/// </summary>
	public bool UseCharReplacement = true; //Use this to determine if this is to replace character or key
	/// <summary>
	/// Column names read from the first language row. A missing size resets the scale to 1 and
	/// missing spacing resets to 0, while missing effect or distance keys keep earlier values.
	/// </summary>
	public string FontKey = "font";
	public string BundleKey = "bundle";
	public string SizeKey = "size";
	public string EffectKey = "effect"; //Contains label effect value, for outline, drop shadow, etc.
	public string EffectDistanceXKey = "effect_distance_X"; //Use for outline/shadow distance
	public string EffectDistanceYKey = "effect_distance_Y"; //Use for outline/shadow distance
	public string SpacingXKey = "spacingx"; //Contains font spacing
	public string SpacingYKey = "spacingy"; //Contains font spacing
	/// <summary>
	/// Overwritten by the distance columns on each language change, and applied to the label
	/// wherever an effect is applied.
	/// </summary>
	public Vector2 EffectDistance = Vector2.one; //Use for outline/shadow distance
	/// <summary>
	/// Prefix and postfix are added after case conversion, so they are never changed in case.
	/// </summary>
	public string Prefix = string.Empty;
	public string Postfix = string.Empty;
	
	public PlaceholderEntry[] Placeholders;
	public bool LoadFontAsync = true;
	/// <summary>
	/// When true, the inspector Effect and EffectDistance take precedence over the repository
	/// effect.
	/// </summary>
	public bool OverwriteEffect;
	public UILabel.Effect Effect;
	public UILabel Label;
	[UIMessageId]
	public int TextID;
	public bool SetText;
	/// <summary>
	/// Takes precedence over CaseOption whenever it is set.
	/// </summary>
	public bool ToUpperCase;
	public TextCaseOption CaseOption;
	public List<int> IgnoreLanguageID = new List<int>();
	
	/// <summary>
	/// Multiplier on the label's original font size, e.g. 24 * 1.5 rounds to 36.
	/// </summary>
	private float _fontSize = 1f;
	private int _effectIndex = 0;
	
	/// <summary>
	/// Zero means not captured yet; it is filled once on the first font load, so later loads scale
	/// from the true original and not from an already scaled size.
	/// </summary>
	private int _originalFontSize = 0;
	
	//Font Spacing
	private int _spacingx = 0;
	private int _originalSpacingx = 0;
	private int _spacingy = 0;
	private int _originalSpacingy = 0;
	
	//Font Effect
	private UILabel.Effect _defaultEffect;
	
	/// <summary>
	/// Language whose settings were last applied; _onEnable compares it because the event handler
	/// is detached while disabled.
	/// </summary>
	int _lastKnownLanguageIndex = ConfigManager.GAME_LANGUAGE;
	protected override void _onAwake()
	{
		//Get the default setting
		if(Label != null)
		{
			// Captured before any language settings are applied, so _doneLoadFont can restore
			// them.
			_originalSpacingx = Label.spacingX;
			_originalSpacingy = Label.spacingY;
			_defaultEffect = Label.effectStyle;
		}
		
		if(InitOnStart)
		{
			Init(this.InputParameter);
		}
	}
	protected override void _onEnable ()
	{
		if(_lastKnownLanguageIndex != ConfigManager.GAME_LANGUAGE)
		{
			_onLanguageChange();
		}
		// Removed again in _onDisable, so a disabled label does not react to language switches.
		ConfigManager.LanguageChange += _onLanguageChange;
	}

	protected override void _onDisable ()
	{
		ConfigManager.LanguageChange -= _onLanguageChange;
	}
	
	protected override bool _onInit (object parm)
	{
		if(!base._onInit(parm))
		{
			return false;
		}
		
		// Applies language settings before _doneInit is set; with async loading the font may
		// arrive later.
		_onLanguageChange();
		_doneInit = true;
		return true;
	}
	
	protected void _onLanguageChange()
	{
		// Recorded first, so _onEnable does not trigger a second update for the same language.
		_lastKnownLanguageIndex = ConfigManager.GAME_LANGUAGE;
		//Query for the repository
		List<DATASET> lang = RepoManager.GetRepoData(RepoManager.Instance.LanguageRepoID, ConfigManager.GAME_LANGUAGE);
		// Only the first row of the language data is read.
		if(lang != null && lang.Count > 0 && lang[0].ContainsKey(FontKey))
		{
			string fontName = (string)lang[0][FontKey];
			string bundleName = string.Empty;
			
			if(lang[0].ContainsKey(BundleKey))
			{
				bundleName = (string)lang[0][BundleKey];
			}
			
			if(lang[0].ContainsKey(SizeKey))
			{
				_fontSize = Convert.ToSingle(lang[0][SizeKey]);
			}
			else
			{
				_fontSize = 1f;
			}
			
			if(lang[0].ContainsKey(EffectKey))
			{
				_effectIndex = Convert.ToInt32(lang[0][EffectKey]);
			}
			else if(Label != null) //Get the current label effect status
			{
				// Keeps the label's current effect, so _doneLoadFont writes back the same style.
				_effectIndex = (int)Label.effectStyle;
			}
			
			if(lang[0].ContainsKey(EffectDistanceXKey))
			{
				EffectDistance.x = Convert.ToInt32(lang[0][EffectDistanceXKey]);
			}
			
			if(lang[0].ContainsKey(EffectDistanceYKey))
			{
				EffectDistance.y = Convert.ToInt32(lang[0][EffectDistanceYKey]);
			}
			
			if(lang[0].ContainsKey(SpacingXKey))
			{
				_spacingx = Convert.ToInt32(lang[0][SpacingXKey]);
			}
			else
			{
				_spacingx = 0;
			}
			
			if(lang[0].ContainsKey(SpacingYKey))
			{
				_spacingy = Convert.ToInt32(lang[0][SpacingYKey]);
			}
			else
			{
				_spacingy = 0;
			}
			
			//Load thie Font in ResourceManager
			ResourceManager.Load(fontName, bundleName, this.LoadFontAsync, _doneLoadFont);
		}
		else
		{
			// With no font configured, the text is still localised and case-converted.
			_setText();
		}
	}
	
	void _doneLoadFont (System.Collections.Generic.List<AssetBundleItemInfo> arg1, object arg2)
	{
		if(arg1 != null && arg1.Count > 0)
		{
			if(arg1[0].Obj != null)
			{
				GameObject fontGO = arg1[0].Obj as GameObject;

				if(fontGO != null)
				{
					UIFont bitmapFont = fontGO.GetComponent<UIFont>();
					if(bitmapFont != null && Label != null)
					{
						Label.bitmapFont = bitmapFont;
						if(_originalFontSize <= 0)
						{
							_originalFontSize = Label.fontSize;
						}
						
						// Spacing is reset to the originals before overrides, so a language with
						// spacing 0 restores the label's own values; only positive values
						// override.
						Label.spacingX = _originalSpacingx;
						Label.spacingY = _originalSpacingy;
						
						if(_spacingx > 0)
						{
							Label.spacingX = _spacingx;
						}
						
						if(_spacingy > 0)
						{
							Label.spacingY = _spacingy;
						}
						
						Label.fontSize = Mathf.RoundToInt(_originalFontSize * _fontSize);
												
						if(OverwriteEffect)
						{
							Label.effectStyle = this.Effect;
							Label.effectDistance = this.EffectDistance;
						}
						else if(_defaultEffect == UILabel.Effect.None) //UIFlareHotText object is having none effect as default
						{
							Label.effectStyle = (UILabel.Effect)_effectIndex;
							Label.effectDistance = this.EffectDistance;
						}
						
						//apply text here
						_setText();
						object parms = _getLocalisationParameters();
						UIInput inputObj = NGUITools.FindInParents<UIInput>(this.gameObject);
						// For a label inside a UIInput, the input's default text is also
						// localised, without case conversion or prefix.
						if(inputObj != null && inputObj.label == Label)
						{

							inputObj.defaultText = LanguageManager.GetString(TextID, parms);

						}
					}
				}
			}
		}
	}
	void _setText()
	{
		if (SetText)
		{
			object parms = _getLocalisationParameters ();

			Label.text = LanguageManager.GetString (TextID, parms);
			
			// Don't let both settings confilict
			if (ToUpperCase || CaseOption == TextCaseOption.UpperCase)
			{
				Label.text = Label.text.ToUpper ();
			}
			else if (CaseOption == TextCaseOption.LowerCase)
			{
				Label.text = Label.text.ToLower ();
			}
			else if (CaseOption == TextCaseOption.FirstLetterUpperCase)
			{
				// Uppercases only the first word character, e.g. "hello world" becomes "Hello
				// world".
				Label.text = Regex.Replace(Label.text, @"^\w",
	            	delegate(Match match) 
					{
	                	return match.ToString().ToUpper();
	            	});
			}
			else if (CaseOption == TextCaseOption.TitleCase)
			{
				// Uppercases each character that starts a word, e.g. "hello world" becomes "Hello
				// World".
				Label.text = Regex.Replace(Label.text, @"\b\w",
	            	delegate(Match match) 
					{
	                	return match.ToString().ToUpper();
	            	});
			}
			
			Label.text = Prefix + Label.text + Postfix;
		}
	}
	
	object _getLocalisationParameters()
	{
		object returnValue = null;
		// Returns null unless placeholders exist and the input is a DATASET.
		if(Placeholders.Length > 0 && InputParameter != null && InputParameter is DATASET)
		{
			//This is parameter out
			DATASET ds = (DATASET)InputParameter;
			if(UseCharReplacement)
			{
				if(Placeholders[0].Placeholder.Length > 0)
				{
					List<string> values = new List<string>();
					for(int i=0; i < Placeholders.Length; ++i)
					{
						PlaceholderEntry item = Placeholders[i];
						// Missing keys give an empty string, so list positions stay aligned with
						// Placeholders.
						values.Add(ds.ContainsKey(item.ValueKey) ? ds[item.ValueKey].ToString() : string.Empty);
					}
					
					returnValue = new object[]{
						Placeholders[0].Placeholder.ToCharArray()[0],
						values};
				}
			}
			else
			{
				Dictionary<string, object> param = new Dictionary<string, object>();
				for(int i=0; i < Placeholders.Length; ++i)
				{
					PlaceholderEntry item = Placeholders[i];
					// Values are passed as stored, not turned into strings.
					param[item.Placeholder] = ds[item.ValueKey];
				}
				
				returnValue = param;
			}
		}
		
		return returnValue;
	}
	
	public enum TextCaseOption
	{
		None,
		UpperCase,
		LowerCase,
		FirstLetterUpperCase,
		TitleCase
	}
	
	[Serializable]
	public class PlaceholderEntry
	{
		/// <summary>
		/// Token text in the localised string; in char mode only the first entry's first character
		/// is used.
		/// </summary>
		public string Placeholder;
		public string ValueKey;
	}
}
