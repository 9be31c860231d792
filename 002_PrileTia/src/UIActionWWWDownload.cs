/*
 * Downloads a URL in a coroutine using Unity's WWW class and turns the response into
 * OutputParameter. Text and texture results are wrapped in a DATASET under OutputKey and also
 * shown on Label or Texture when those are set. JSON becomes a list of DATASETs, and the DATASET
 * mode returns the single element whose Key equals ReadID. Success runs CmdDelegateList; an error
 * runs OnErrorDelegateList with the error text under "message". When ShowLoading is set, the
 * loading indicator is shown around the whole request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIActionWWWDownload : UICommands
{
	private enum DOWNLOAD_TYPE
	{
		TEXT,
		TEXTURE,
		BYTE,
		AUDIO,
		JSON,
		DATASET
	}

	public string URL = string.Empty;

	public int ReadID = 0;

	public UILabel Label = null;
	public UITexture Texture = null;

	[HideInInspector]
	public List<UIEventDelegate> OnErrorDelegateList = new List<UIEventDelegate>();

	public string OutputKey = "output";

	public bool ShowLoading = true;
    
	public void OpenLink()
	{
		if (!string.IsNullOrEmpty(URL))
		{
			Application.OpenURL(URL);
		}
	}

	public void DownloadAsText()
	{
		StartCoroutine("_download", DOWNLOAD_TYPE.TEXT);
	}
    
	public void DownloadAsTexture()
	{
		StartCoroutine("_download", DOWNLOAD_TYPE.TEXTURE);
	}
    
	public void DownloadAsJSON()
	{
		StartCoroutine("_download", DOWNLOAD_TYPE.JSON);
	}
    
	public void DownloadAsDATASET()
	{
		StartCoroutine("_download", DOWNLOAD_TYPE.DATASET);
	}


	/// <summary>
	/// <para>찾은 파일로 DATASET 혹은 List(DATASET)객체 형태로 return</para>
	/// <para>찾은 데이터셋이 없으면 기본 데이터셋 객체 return</para>
	/// </summary>
	private object _outputToDataset(DOWNLOAD_TYPE type, WWW www)
	{
		DATASET output = new DATASET();

		switch (type)
		{
		case DOWNLOAD_TYPE.TEXT:
			{
				output.Add(OutputKey, www.text);

				if (Label != null)
				{
					Label.text = www.text;
				}

				break;
			}

		case DOWNLOAD_TYPE.TEXTURE:
			{
				output.Add(OutputKey, www.texture);

				if (Texture != null)
				{
					Texture.mainTexture = www.texture;
				}

				break;
			}

		case DOWNLOAD_TYPE.BYTE:
			{
				output.Add(OutputKey, www.bytes);

				break;
			}

		case DOWNLOAD_TYPE.AUDIO:
			{
				output.Add(OutputKey, www.audioClip);

				break;
			}

		case DOWNLOAD_TYPE.JSON:
			{
				return DataRepo.LoadToDatasetList(www.text);
			}

		case DOWNLOAD_TYPE.DATASET:
			{
				List<DATASET> lst = DataRepo.LoadToDatasetList(www.text);

				//key 값으로 찾기 있으면 줌
				for (int i = 0; i < lst.Count; i++)
				{
					DATASET ds = lst[i];
					if (ds.Key == ReadID)
					{
						return ds;
					}
				}

				// When no element matches ReadID, this falls through to the empty output dataset.
				break;
			}

		default:
			break;
		}

		return output;
	}

	private IEnumerator _download(DOWNLOAD_TYPE type)
	{
		if (ShowLoading)
		{
			UIManager.ShowLoading(true, false);
		}

		// Appends "?p=" and Helper.TimeStamp as is, so a URL that already has a query string ends
		// up with a second "?".
		string url = URL + "?p=" + Helper.TimeStamp.ToString();
		WWW www = new WWW(url);

		yield return www;

		bool isError = false;

		// Only a null error counts as success; response content is not checked before it is
		// converted.
		if (www.error == null)
		{
			OutputParameter = _outputToDataset(type, www);
		}
		else
		{
			isError = true;
			DATASET result = new DATASET();
			result.Add("message", www.error);

			OutputParameter = result;
		}

		if (isError)
		{
			UIEventDelegate.Execute(OnErrorDelegateList);
		}
		else
		{
			UIEventDelegate.Execute(CmdDelegateList);
		}

		// The loading indicator is hidden only after the delegates have run.
		if (ShowLoading)
		{
			UIManager.ShowLoading(false, false);
		}
	}
}
