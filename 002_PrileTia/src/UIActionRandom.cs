/*
 * Writes a random int or float to a DATASET under OutputKey, or initialises one randomly picked
 * action with the current input.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIActionRandom : UIAction
{
	public string OutputKey = "random";
	public bool IsInteger = true;
	public bool ForceToEvenNumber = false;
	public bool ForceToOddNumber = false;
	public int MinInt;
	public int MaxInt = 1;
	public float MinFloat;
	public float MaxFloat = 1;
	
	public List<UIAction> Actions = new List<UIAction>();
	
	public bool IsFloat;

	public static int GetRandomIntStatic (int MinInt, int MaxInt, bool ForceToEvenNumber, bool ForceToOddNumber)
	{
		// The integer maximum is exclusive: Min 0 and Max 10 give 0 to 9.
		int rand = Random.Range(MinInt, MaxInt);
		
		bool isOdd = (rand % 2) > 0;
		if(isOdd && ForceToEvenNumber || !isOdd && ForceToOddNumber)
		{
			// To fix parity, it steps up while still below the maximum, else down while at or
			// above the minimum, else uses 0. E.g. Min 3, Max 4, forcing even: 3 cannot become 4
			// or 2, so the result is 0.
			if(rand + 1 < MaxInt)
			{
				++rand;
			}
			else if(rand - 1 >= MinInt)
			{
				--rand;
			}
			else
			{
				rand  = 0;
			}
		}
		
		return rand;
	}
	
	/// <summary>
	/// Get 1 random number
	/// </summary>
	public void GetRandomInt()
	{
		DATASET ds = new DATASET();
		ds.Add(OutputKey, GetRandomIntStatic(MinInt, MaxInt, ForceToEvenNumber, ForceToOddNumber));
		OutputParameter = ds;
	}
	
	public void GetRandomFloat()
	{
		DATASET ds = new DATASET();
		ds.Add(OutputKey, Random.Range(MinFloat, MaxFloat));
		OutputParameter = ds;
	}
	
	public void RandomActionInit()
	{
		if(Actions.Count > 0)
		{
			// Every action has an equal chance of being picked.
			int pickIndex = Random.Range(0, Actions.Count);
			Actions[pickIndex].Init(InputParameter);
		}
	}
}
