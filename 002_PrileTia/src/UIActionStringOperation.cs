/*
 * Two string actions driven by an input DATASET. GetText reads a numeric text id, asks
 * LanguageManager for the localised string with placeholder values drawn from InputParameter, and
 * stores it under GetTextOutputKey. DoOperation collects the values named by InputKeys into a
 * positional argument list, runs the function chosen by OperationType on it, and stores the result
 * under OutputKey. Results are ints, bools, strings, or lists of small DATASETs for splits and
 * matches. Both methods then set OutputParameter and run their own delegate list, whether or not a
 * result was produced.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;

public class UIActionStringOperation : UIAction {
	/// <summary>
	/// Id of the localised text; GetText overwrites it from the input when the id key is present,
	/// and values of 0 or below produce no text.
	/// </summary>
	public int TextID;
	public bool UseCharReplacement = true;
    /// <summary>
    /// Entries in the order their values are passed to LanguageManager; with UseCharReplacement
    /// only the first entry's first character serves as the marker.
    /// </summary>
    public PlaceholderEntry[] Placeholders;
	public string GetTextKey = "textid";
	public string GetTextOutputKey = "text";
	public bool OutputTextToNewDataset = true;
	
	public STRING_FUNCTION_TYPE OperationType = STRING_FUNCTION_TYPE.LENGTH;
	public List<string> InputKeys;
	public string OutputKey = "output";
	public bool OutputToNewDataset = true;
	/// <summary>
	/// Positional arguments rebuilt by each DoOperation call and read by every _do* helper; index 0
	/// holds the text being worked on.
	/// </summary>
	private List<string> _inputData = new List<string>();
	
	public string SplitOutputKey = "split";
	public string MatchesOutputKey = "match";
	public string MatchesOutputIndexKey = "index";
	
	[HideInInspector]
	public List<UIEventDelegate> GetTextDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> StringOperationDelegateList = new List<UIEventDelegate>();
	
	public void GetText(object parm) {
		DATASET output = null;
		// The input DATASET is reused as output only when OutputTextToNewDataset is false;
		// otherwise the text goes into a fresh DATASET.
		if (!OutputTextToNewDataset && parm != null && parm is DATASET) { output = (DATASET)(parm); }
		else { output = new DATASET(); }
		
		if (parm != null && parm is DATASET) {
			DATASET input = (DATASET)(parm);
			if (!string.IsNullOrEmpty(GetTextKey) && input.ContainsKey(GetTextKey)) {
				string textId = input[GetTextKey].ToString();
                if (!string.IsNullOrEmpty(textId))
                {
                    // TryParse writes TextID directly, so a non-numeric id leaves it at 0 and no
                    // text is produced, while an absent or empty id keeps the previous TextID.
                    bool successConvertToNumer = int.TryParse(textId, out TextID);
                    if (!successConvertToNumer)
                    {
                        TextID = 0;
                    }
				}
			}
		}
		
		if (TextID > 0) {
            // Placeholder values come from InputParameter, not from the parm passed to GetText.
            object param = _getLocalisationParameters();
            string text = LanguageManager.GetString(TextID, param);
			output[GetTextOutputKey] = text;
			
		}
		
		OutputParameter = output;
		UIEventDelegate.Execute(GetTextDelegateList);
	}

    /// <summary>
    /// Builds the parameter object for LanguageManager.GetString, returning null when there are no
    /// placeholders or InputParameter is not a DATASET. Char mode yields a two-element array of the
    /// marker character and the values as strings in placeholder order; the other mode yields a
    /// dictionary from each Placeholder string to its raw value.
    /// </summary>
    private object _getLocalisationParameters() {
        object param = null;
        if (this.Placeholders.Length > 0 && InputParameter != null && InputParameter is DATASET)
        {
            DATASET input = (DATASET)InputParameter;

            if (this.UseCharReplacement)
            {
                // An empty first Placeholder leaves param null, so the text is fetched with no
                // replacements.
                if (this.Placeholders[0].Placeholder.Length > 0)
                {
                    object[] replacementData = new object[2];
                    // Example: entries {"#", "a"} and {"#", "b"} with a = "x" and b = 5 give {'#',
                    // ["x", "5"]}; the Placeholder text of later entries is never read.
                    replacementData[0] = this.Placeholders[0].Placeholder.ToCharArray()[0];

                    List<string> replacementList = new List<string>();
                    replacementData[1] = replacementList;
                    for (int i = 0; i < this.Placeholders.Length; i++)
                    {
                        PlaceholderEntry entry = this.Placeholders[i];

                        string val = String.Empty;
                        if (input.ContainsKey(entry.ValueKey))
                        {
                            val = input[entry.ValueKey].ToString();
                        }

                        replacementList.Add(val);
                    }
                    param = replacementData;
                }
            }
            else
            {
                // Values are kept as the stored objects rather than turned into strings, unlike
                // char mode.
                Dictionary<string, object> replacementData = new Dictionary<string, object>();
                for (int i = 0; i < this.Placeholders.Length; i++)
                {
                    PlaceholderEntry entry = this.Placeholders[i];
                    // A missing ValueKey gives an empty string, as in char mode.
                    replacementData[entry.Placeholder] = input.ContainsKey(entry.ValueKey) ? input[entry.ValueKey] : String.Empty;
                }
                param = replacementData;
            }
        }
        return param;
    }

	public void DoOperation(object parm) {
		DATASET output = new DATASET();
		// Same reuse rule as GetText, governed by OutputToNewDataset; the DATASET created first is
		// dropped when the input is reused.
		if (!OutputToNewDataset && parm != null && parm is DATASET) { output = (DATASET)(parm); }
		else { output = new DATASET(); }
		
		if (parm != null && parm is DATASET) {
			DATASET input = (DATASET)(parm);
			_inputData.Clear();
			// A missing or empty key contributes an empty string so later arguments keep their
			// positions: InputKeys ["text", "start"] with only text present gives [text, ""].
			for (int i=0; i<InputKeys.Count; i++) {
				string key = InputKeys[i];
				if (!string.IsNullOrEmpty(key) && input.ContainsKey(key)) {
					_inputData.Add(input[key].ToString()); 
				}
				else {
					_inputData.Add(string.Empty);
				}
			}
			
			object data = _doOperation();
			// Only an unhandled OperationType returns null, and then OutputKey is left unset.
			if (data != null) { output.Add(OutputKey, data); }
		}
		
		OutputParameter = output;
		// Runs even when parm was not a DATASET, in which case OutputParameter is an empty
		// DATASET.
		UIEventDelegate.Execute(StringOperationDelegateList);
	}
	
	/// <summary>
	/// Dispatches on OperationType; each helper reads _inputData and returns a boxed result.
	/// </summary>
	private object _doOperation() {
		object output = null;
		switch (OperationType) {
		    case STRING_FUNCTION_TYPE.LENGTH: {
			    output = _doStringLength();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.CONCAT: {
			    output = _doConcat();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.SUBSTRING: {
			    output = _doSubstring();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.SUBSTRING_INDEX: {
			    output = _doSubstringIndex();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.SPLIT: {
			    output = _doStringSplit();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.REGEX_SPLIT: {
			    output = _doStringRegexSplit();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.REPLACE: {
			    output = _doStringReplace();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.REGEX_REPLACE: {
			    output = _doStringRegexReplace();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.INSERT: {
			    output = _doStringInsert();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.COMPARE: {
			    output = _doStringCompare();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.COMPARE_IGNORE_CASE: {
			    output = _doStringCompareIgnoreCase();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.STARTS_WITH: {
			    output = _doStringStartsWith();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.ENDS_WITH: {
			    output = _doStringEndsWith();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.CONTAINS: {
			    output = _doStringContains();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.REGEX_IS_MATCH: {
			    output = _doStringRegexIsMatch();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.REGEX_MATCHES: {
			    output = _doStringRegexMatches();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.INDEX_OF: {
			    output = _doStringIndexOf();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.LAST_INDEX_OF: {
			    output = _doStringLastIndexOf();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.PAD_LEFT: {
			    output = _doStringPadLeft();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.PAD_RIGHT: {
			    output = _doStringPadRight();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.TRIM: {
			    output = _doStringTrim();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.TRIM_START: {
			    output = _doStringTrimStart();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.TRIM_END: {
			    output = _doStringTrimEnd();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.TO_UPPER: {
			    output = _doStringToUpper();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.TO_LOWER: {
			    output = _doStringToLower();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.FIRST_CHARACTER_UPPER_CASE: {
			    output = _doStringFirstCharacterUpperCase();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.TITLE_CASE: {
			    output = _doStringTitleCase();
			    break;
            }
			
		    case STRING_FUNCTION_TYPE.FORMAT: {
			    output = _doStringFormat();
			    break;
            }
			
		    default: { 
			    output = null;
			    break;
             }
		}
		
		return output;
	}
	
	/// <summary>
	/// Length of the first argument, or 0 when InputKeys is empty.
	/// </summary>
	private object _doStringLength() {
		if (_inputData.Count >= 1) { return _inputData[0].Length; }
		return 0;
	}
	
	/// <summary>
	/// Joins all arguments in order; with no arguments the result is an empty string.
	/// </summary>
	private object _doConcat() {
		System.Text.StringBuilder output = new System.Text.StringBuilder();
		
		for (int i=0; i<_inputData.Count; i++) {
			output.Append(_inputData[i]);
		}
		
		return output.ToString();
	}
	
	/// <summary>
	/// Arguments: text, start index, optional length. An invalid start gives an empty string and an
	/// invalid length falls back to the rest of the text. Example: "abcdef", "2", "3" gives "cde",
	/// while "2", "9" runs past the end and gives "cdef".
	/// </summary>
	private object _doSubstring() {
		string output = string.Empty; 
		if (_inputData.Count >= 2) {
			string text = _inputData[0];
			bool textIsNotNullOrEmpty = !(string.IsNullOrEmpty(text));
			
			int startIndex = 0;
			bool startIndexIsNumber = false; //asuming no start index given, set as 0 by default
			
			int length = 0;
			bool lengthIsNumber = false; //asuming no length given
			
			// The start must lie inside the text, so a start equal to its length is rejected.
			if (textIsNotNullOrEmpty && int.TryParse(_inputData[1], out startIndex) && startIndex >= 0 && startIndex < text.Length) { startIndexIsNumber = true; }
			if (startIndexIsNumber && _inputData.Count >= 3 && int.TryParse(_inputData[2], out length) && length >= 0 && startIndex + length <= text.Length) { lengthIsNumber = true; }
			
			if (textIsNotNullOrEmpty && startIndexIsNumber) {
				if (lengthIsNumber) { output = text.Substring(startIndex, length); }
				else { output = text.Substring(startIndex); }
			}
		}
		return output;
	}
	
	/// <summary>
	/// Like _doSubstring, but the third argument is an exclusive end index that must be above the
	/// start and at most the text length. Example: "abcdef", "1", "4" gives "bcd".
	/// </summary>
	private object _doSubstringIndex() {
		string output = string.Empty; 
		if (_inputData.Count >= 2) {
			string text = _inputData[0];
			bool textIsNotNullOrEmpty = !(string.IsNullOrEmpty(text));
			
			int startIndex = 0;
			bool startIndexIsNumber = false;
			
			int endIndex = 0;
			bool endIndexIsNumber = false;
			
			if (textIsNotNullOrEmpty && int.TryParse(_inputData[1], out startIndex) && startIndex >= 0 && startIndex < text.Length) { startIndexIsNumber = true; } 
			if (startIndexIsNumber && _inputData.Count >= 3 && int.TryParse(_inputData[2], out endIndex) && endIndex > startIndex && endIndex <= text.Length) { endIndexIsNumber = true; } 

			if (textIsNotNullOrEmpty && startIndexIsNumber) {
				if (endIndexIsNumber) { 
					int substringLength = endIndex - startIndex;
					output = text.Substring(startIndex, substringLength); 
				}
				else { output = text.Substring(startIndex); }
			}
		}
		return output;
	}
	
	/// <summary>
	/// Every argument after the first is a separator, and empty pieces are dropped. Example:
	/// "a,b;;c" with "," and ";" gives three DATASETs holding "a", "b" and "c" under
	/// SplitOutputKey. Fewer than two arguments give an empty list.
	/// </summary>
	private object _doStringSplit() {
		List<DATASET> output = new List<DATASET>();
		if (_inputData.Count >= 2) {
			string text = _inputData[0];
			
			string[] separator = new string[_inputData.Count-1];
			for (int i=1; i<_inputData.Count; i++) {
				separator[i-1] = _inputData[i];
			}
			
			string[] substrings = text.Split(separator, StringSplitOptions.RemoveEmptyEntries);
			for (int i=0; i<substrings.Length; i++) {
				DATASET data = new DATASET();
				data[SplitOutputKey] = substrings[i];
				output.Add(data); 
			}
		}
		return output;
	}
	
	/// <summary>
	/// Arguments: text, pattern, optional removeEmpty flag. The flag defaults to true and keeps
	/// that value when the third argument does not parse as a bool; a malformed pattern makes
	/// Regex.Split throw.
	/// </summary>
	private object _doStringRegexSplit() {
		List<DATASET> output = new List<DATASET>();
		if (_inputData.Count >= 2) {
			string input = _inputData[0];
			string pattern = _inputData[1];
			
			bool removeEmptyEntries = true;
			
			if (_inputData.Count >= 3) { 
				bool removeEmptyEntriesResult = true;
				if (bool.TryParse(_inputData[2], out removeEmptyEntriesResult)) { removeEmptyEntries = removeEmptyEntriesResult; }
			}
			
			string[] substrings = Regex.Split(input, pattern);
			for (int i=0; i<substrings.Length; i++) {
				if (!removeEmptyEntries || (removeEmptyEntries && substrings[i].Length > 0)) {
					DATASET data = new DATASET();
					data[SplitOutputKey] = substrings[i];
					output.Add(data); 
				}
			}
		}
		return output;
	}
	
	/// <summary>
	/// Arguments after the text are old/new pairs applied in order, so each pair sees the previous
	/// result and a trailing unpaired argument is ignored. Example: "aXb", "X", "Y", "Y", "Z" gives
	/// "aZb".
	/// </summary>
	private object _doStringReplace() {
		string output = string.Empty;
		
		if (_inputData.Count >= 3) {
			output = _inputData[0];
			
			for (int i=1; i+1<_inputData.Count; i+=2) {
				string oldText = _inputData[i];
				string newText = _inputData[i+1];
				
				// String.Replace throws on an empty old text, so such pairs are skipped.
				if (oldText.Length > 0) { output = output.Replace(oldText, newText); }
			}
		}
		return output;
	}
	
	/// <summary>
	/// Same pairing as _doStringReplace, with each old text used as a regex pattern and each new
	/// text as a replacement string in which $1-style group references apply.
	/// </summary>
	private object _doStringRegexReplace() {
		string output = string.Empty;
		if (_inputData.Count >= 3) {
			output = _inputData[0];
			
			for (int i=1; i+1<_inputData.Count; i+=2) {
				string oldText = _inputData[i];
				string newText = _inputData[i+1];
				
				Regex regex = new Regex(oldText);
				output = regex.Replace(output, newText);
			}
		}
		return output;
	}
	
	/// <summary>
	/// Arguments: text, index, insert. The index may equal the text length, which appends; an empty
	/// text or invalid index gives an empty string. Example: "abc", "3", "d" gives "abcd".
	/// </summary>
	private object _doStringInsert() {
		string output = string.Empty;
		
		if (_inputData.Count >= 3) {
			string text = _inputData[0];
			bool textIsNotNullOrEmpty = !(string.IsNullOrEmpty(text));
			
			int startIndex = 0;
			bool startIndexIsNumber = false;
			
			string insert = _inputData[2];
			
			if (textIsNotNullOrEmpty && int.TryParse(_inputData[1], out startIndex) && startIndex >= 0 && startIndex <= text.Length) { startIndexIsNumber = true; }
			if (textIsNotNullOrEmpty && startIndexIsNumber) {
				output = text.Insert(startIndex, insert);
			}
		}
		return output;
	}
	
	/// <summary>
	/// Returns string.Compare's negative, zero or positive result, or 0 with fewer than two
	/// arguments. A third argument enables case-insensitivity only when it parses as true;
	/// otherwise TryParse leaves ignoreCase false.
	/// </summary>
	private object _doStringCompare() {
		int output = 0;
		
		if (_inputData.Count >= 2) {
			string strA = _inputData[0];
			string strB = _inputData[1];
			
			bool ignoreCase = false;
			if (_inputData.Count >= 3) { bool.TryParse(_inputData[2], out ignoreCase); }
			
			output = string.Compare(strA, strB, ignoreCase);
		}
		return output;
	}
	
	/// <summary>
	/// Ignores case regardless of any third argument.
	/// </summary>
	private object _doStringCompareIgnoreCase() {
		int output = 0;
		
		if (_inputData.Count >= 2) {
			string strA = _inputData[0];
			string strB = _inputData[1];
			output = string.Compare(strA, strB, ignoreCase: true);
		}
		return output;
	}
	
	/// <summary>
	/// The string overloads of StartsWith and EndsWith compare using the current culture; an empty
	/// value gives true.
	/// </summary>
	private object _doStringStartsWith() {
		bool output = false;
		
		if (_inputData.Count >= 2) {
			string str = _inputData[0];
			string value = _inputData[1];
			
			output = str.StartsWith(value);
		}
		return output;
	}
	
	/// <summary>
	/// Same rules as _doStringStartsWith, checked at the end of the text.
	/// </summary>
	private object _doStringEndsWith() {
		bool output = false;
		
		if (_inputData.Count >= 2) {
			string str = _inputData[0];
			string value = _inputData[1];
			
			output = str.EndsWith(value);
		}
		return output;
	}
	
	/// <summary>
	/// Ordinal, case-sensitive search; an empty value gives true.
	/// </summary>
	private object _doStringContains() {
		bool output = false;
		
		if (_inputData.Count >= 2) {
			string text = _inputData[0];
			string value = _inputData[1];
			
			output = text.Contains(value);
		}
		return output;
	}
	
	/// <summary>
	/// True when the pattern matches anywhere in the text, not only the whole text.
	/// </summary>
	private object _doStringRegexIsMatch() {
		bool output = false;
		
		if (_inputData.Count >= 2) {
			string text = _inputData[0];
			string pattern = _inputData[1];
			
			Regex regex = new Regex(pattern);
			output = regex.IsMatch(text);
		}
		return output;
	}
	
	/// <summary>
	/// Each match becomes a DATASET holding its text under MatchesOutputKey and its start position
	/// under MatchesOutputIndexKey; no match gives an empty list.
	/// </summary>
	private object _doStringRegexMatches() {
		List<DATASET> output = new List<DATASET>();
		
		if (_inputData.Count >= 2) {
			string input = _inputData[0];
			string pattern = _inputData[1];
			
			MatchCollection matches = Regex.Matches(input, pattern);
			foreach (Match match in matches) {
				DATASET data = new DATASET();
				data[MatchesOutputKey] = match.Value;
				data[MatchesOutputIndexKey] = match.Index;
				output.Add(data);
			}
		}
		
		return output;
	}
	
	/// <summary>
	/// Arguments: text, value, optional start, optional count. An out-of-range start falls back to
	/// 0 and an out-of-range count to the rest of the text. Example: "banana", "a", "2" searches
	/// from index 2 over 4 characters and returns 3; not found gives -1.
	/// </summary>
	private object _doStringIndexOf() {
		int output = -1;
		
		if (_inputData.Count >= 2) {
			string text = _inputData[0];
			string value = _inputData[1];
			
			int startIndex = 0;
			if (_inputData.Count >= 3) {
				int startIndexResult = 0;
				if (int.TryParse(_inputData[2], out startIndexResult) && 
					startIndexResult >= 0 && startIndexResult <= text.Length) {
					
					startIndex = startIndexResult; 
				}
			}

			int count = text.Length-startIndex;
			if (_inputData.Count >= 4) {
				int countResult = 0;
				if (int.TryParse(_inputData[3], out countResult) && 
					countResult > 0 && countResult <= text.Length - startIndex) {
					
					count = countResult;
				}			
			}
			
			output = text.IndexOf(value, startIndex, count);
		}
		
		return output;
	}
	
	/// <summary>
	/// Searches backward from the start index over count characters. The start defaults to the last
	/// index and stays there when invalid; count defaults to start+1, covering everything up to the
	/// start. Example: "banana", "a", "4" searches indices 4 down to 0 and returns 3.
	/// </summary>
	private object _doStringLastIndexOf() {
		int output = -1;
		
		if (_inputData.Count >= 2) {
			string text = _inputData[0];
			string value = _inputData[1];
			
			int startIndex = text.Length-1;
			if (_inputData.Count >= 3) {
				int startIndexResult = 0;
				if (int.TryParse(_inputData[2], out startIndexResult) && 
					startIndexResult >= 0 && startIndexResult < text.Length) {
					
					startIndex = startIndexResult; 
				}
			}
			
			int count = startIndex+1;
			if (_inputData.Count >= 4) {
				int countResult = 0;
				if (int.TryParse(_inputData[3], out countResult) && 
					countResult > 0 && countResult <= startIndex+1) {
					
					count = countResult;
				}			
			}
			
			output = text.LastIndexOf(value, startIndex, count);
		}
		
		return output;
	}
	
	/// <summary>
	/// Arguments: text, total width, optional padding string of which only the first character is
	/// used. Example: "7", "3", "0" gives "007"; a width below the text length leaves the text
	/// unchanged.
	/// </summary>
	private object _doStringPadLeft() {
		string output = string.Empty;
		
		if (_inputData.Count >= 2) {
			string text = _inputData[0];
			
			int totalLength = text.Length;
			// On failure TryParse sets totalLength to 0, which the next line raises to the text
			// length, so an unparsable width adds no padding.
			int.TryParse(_inputData[1], out totalLength);
			if (totalLength < text.Length) { totalLength = text.Length; } 
			
			char paddingChar = ' ';
			if (_inputData.Count >= 3) {
				string paddingCharString = _inputData[2];
				if (paddingCharString.Length > 0) { paddingChar = paddingCharString.ToCharArray(0, 1)[0]; }
			}
			
			output = text.PadLeft(totalLength, paddingChar);
		}
		
		return output;
	}
	
	/// <summary>
	/// Same rules as _doStringPadLeft applied on the right: "ab", "4", "." gives "ab..".
	/// </summary>
	private object _doStringPadRight() {
		string output = string.Empty;
		
		if (_inputData.Count >= 2) {
			string text = _inputData[0];
			
			int totalLength = text.Length;
			int.TryParse(_inputData[1], out totalLength);
			if (totalLength < text.Length) { totalLength = text.Length; } 
			
			char paddingChar = ' ';
			if (_inputData.Count >= 3) {
				string paddingCharString = _inputData[2];
				if (paddingCharString.Length > 0) { paddingChar = paddingCharString.ToCharArray(0, 1)[0]; }
			}
			
			output = text.PadRight(totalLength, paddingChar);
		}
		
		return output;
	}
	
	/// <summary>
	/// With no second argument, or an empty one, whitespace is trimmed; otherwise every character
	/// of the second argument is trimmed from both ends. Example: "--ab-", "-" gives "ab".
	/// </summary>
	private object _doStringTrim() {
		string output = string.Empty;
		
		if (_inputData.Count >= 1) {
			string text = _inputData[0];
			
			char[] trimChars = null;
			if (_inputData.Count >= 2) { trimChars = _inputData[1].ToCharArray(); }
			
			output = text.Trim(trimChars);
		}
		
		return output;
	}
	
	/// <summary>
	/// Same character rules as _doStringTrim, applied at the start only.
	/// </summary>
	private object _doStringTrimStart() {
		string output = string.Empty;
		
		if (_inputData.Count >= 1) {
			string text = _inputData[0];
			
			char[] trimChars = null;
			if (_inputData.Count >= 2) { trimChars = _inputData[1].ToCharArray(); }
			
			output = text.TrimStart(trimChars);
		}
		
		return output;
	}
	
	/// <summary>
	/// Same character rules as _doStringTrim, applied at the end only.
	/// </summary>
	private object _doStringTrimEnd() {
		string output = string.Empty;
		
		if (_inputData.Count >= 1) {
			string text = _inputData[0];
			
			char[] trimChars = null;
			if (_inputData.Count >= 2) { trimChars = _inputData[1].ToCharArray(); }
			
			output = text.TrimEnd(trimChars);
		}
		
		return output;
	}
	
	/// <summary>
	/// ToUpper and ToLower here follow the current culture's casing rules.
	/// </summary>
	private object _doStringToUpper() {
		string output = string.Empty;

		if (_inputData.Count >= 1) {
			string text = _inputData[0];
			
			output = text.ToUpper();
		}

		return output;
	}
	
	private object _doStringToLower() {
		string output = string.Empty;

		if (_inputData.Count >= 1) {
			string text = _inputData[0];
			
			output = text.ToLower();
		}

		return output;
	}
	
	/// <summary>
	/// Upper-cases only a word character at position 0, so text starting with a space or
	/// punctuation is returned unchanged.
	/// </summary>
	private object _doStringFirstCharacterUpperCase() {
		string output = string.Empty;
		
		if (_inputData.Count >= 1) {
			string text = _inputData[0];
			
			output = Regex.Replace(text, @"^\w", match => { return match.ToString().ToUpper(); });
		}

		return output;
	}
	
	/// <summary>
	/// Upper-cases the first character of each word and leaves the rest as is: "hello wORLD" gives
	/// "Hello WORLD".
	/// </summary>
	private object _doStringTitleCase() {
		string output = string.Empty;
		
		if (_inputData.Count >= 1) {
			string text = _inputData[0];
			
			output = Regex.Replace(text, @"\b\w", match => { return match.ToString().ToUpper(); });
		}

		return output;
	}
	
	/// <summary>
	/// The first argument is the format string and the rest fill {0}, {1} and so on as strings.
	/// Example: "{0}-{1}", "a", "b" gives "a-b"; "{2}" with two values throws FormatException,
	/// which is caught so the unformatted template is returned.
	/// </summary>
	private object _doStringFormat() {
		string output = string.Empty;
		
		if (_inputData.Count >= 1) {
			output = _inputData[0];
			object[] formatParams = new object[_inputData.Count-1];
			
			for (int i=1; i<_inputData.Count; i++) {
				formatParams[i-1] = _inputData[i];
			}
			
			try {
				output = string.Format(output, formatParams);
			}
			catch (FormatException) {
			}
		}

		return output;
	}

    /// <summary>
    /// Pairs a placeholder marker with the input DATASET key whose value replaces it.
    /// </summary>
    [Serializable]
    public class PlaceholderEntry
    {
        public string Placeholder;
        public string ValueKey;
    }

}
