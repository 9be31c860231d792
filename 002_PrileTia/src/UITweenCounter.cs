/*
 * Counts an int from StartInt to EndInt by tweening its own Counter field with HOTween. On each
 * update it writes the current value under "counter" in the DATASET passed to Init. Init can set
 * both ends from "startint" and "endint" entries.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

public class UITweenCounter : UITween
{
    public int StartInt;
    public int EndInt;

    public int Counter;

    protected override void _formSequence()
    {
        _seq = new Sequence();
        _seq.loops = NumberOfLoops;
        _seq.loopType = Loop;
        _seq.autoKillOnComplete = KillOnComplete;

        // Reset before building so every rebuild counts up from StartInt again.
        Counter = StartInt;

        // Always tweens the "Counter" member, so TweenPropertyName is not used here, although
        // ResetTween still needs it to be non-empty.
        _seq.Insert(Delay, HOTween.To(this,
                                      Duration,
                                      new TweenParms().Prop("Counter", EndInt)
                                                      .OnUpdate(_tweenUpdate)
                                                      .OnComplete(_tweenDone)
                                                      .Ease(EaseType)));
    }

    protected override void _onUpdateTween()
    {
        DATASET result = null;
        // Only a DATASET output gets the value; any other output is left alone.
        if (OutputParameter != null && OutputParameter is DATASET)
        {
            result = (DATASET)OutputParameter;
            if (result.ContainsKey("counter"))
            {
                // Overwrites or adds the entry so the key holds only the latest count.
                result["counter"] = Counter;
            }
            else
            {
                result.Add("counter", Counter);
            }
            OutputParameter = result;
        }
    }

    protected override bool _onInit(object parm)
    {
        // Stops if the base initialisation fails, leaving the counter settings unchanged.
        if (!base._onInit(parm))
        {
            return false;
        }

        DATASET dataset = null;

        if (parm != null && parm is DATASET)
        {
            dataset = (DATASET)parm;
            if (dataset.ContainsKey("startint"))
            {
                // Values go through ToString and int.Parse, so "12" and 12 both work; text that is
                // not a number throws.
                StartInt = int.Parse(dataset["startint"].ToString());
            }

            if (dataset.ContainsKey("endint"))
            {
                EndInt = int.Parse(dataset["endint"].ToString());
            }
            // The caller's own dictionary becomes the output, so it sees each "counter" update.
            OutputParameter = dataset;
        }

        return true;
    }
}
