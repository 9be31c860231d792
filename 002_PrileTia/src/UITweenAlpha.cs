/*
 * Fades NGUI sprites, textures and labels by tweening the property named by TweenPropertyName on
 * each target to EndVal. Every tween goes into one Sequence at the same Delay, so all targets fade
 * together from their current values. Update and completion callbacks are attached per target, so
 * the base delegate lists fire once for each target.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using DATASET = System.Collections.Generic.Dictionary<string, object>;

public class UITweenAlpha : UITween
{
    public float StartVal;
    public float EndVal;

    public List<UISprite> TweenObjMat = new List<UISprite>();
    public List<UITexture> TweenObjTexMat = new List<UITexture>();
    public List<UILabel> TweenTextMat = new List<UILabel>();

    protected override void _formSequence()
    {
        // A new Sequence each time; the base class kills any previous one in EndTween.
        _seq = new Sequence();
        _seq.loops = NumberOfLoops;
        _seq.loopType = Loop;
        // When KillOnComplete is set, HOTween also disposes the sequence itself on completion.
        _seq.autoKillOnComplete = KillOnComplete;

        for (int i = 0; i < TweenObjMat.Count; i++)
        {
            // Inserting at Delay rather than appending makes every tween start at the same moment.
            _seq.Insert(Delay, HOTween.To(TweenObjMat[i],
                                         Duration,
                                         new TweenParms().Prop(TweenPropertyName, EndVal)
                                                         .OnUpdate(_tweenUpdate)
                                                         .OnComplete(_tweenDone)
                                                         .Ease(EaseType)));
        }

        // Textures get the same property name and end value as sprites, so the property must exist
        // on both types.
        for (int i = 0; i < TweenObjTexMat.Count; i++)
        {
            _seq.Insert(Delay, HOTween.To(TweenObjTexMat[i],
                                         Duration,
                                         new TweenParms().Prop(TweenPropertyName, EndVal)
                                                         .OnUpdate(_tweenUpdate)
                                                         .OnComplete(_tweenDone)
                                                         .Ease(EaseType)));
        }

        // Labels are tweened the same way, so TweenPropertyName must name a property on labels
        // too.
        for (int i = 0; i < TweenTextMat.Count; i++)
        {
            _seq.Insert(Delay, HOTween.To(TweenTextMat[i],
                                         Duration,
                                         new TweenParms().Prop(TweenPropertyName, EndVal)
                                                         .OnUpdate(_tweenUpdate)
                                                         .OnComplete(_tweenDone)
                                                         .Ease(EaseType)));
        }
    }
}
