/*
 * Tweens a colour property named by TweenPropertyName to EndVal on NGUI sprites, labels and
 * textures and on every material of the listed skinned and plain mesh renderers. Every tween goes
 * into one Sequence at the same Delay, so all targets change together from their current values.
 * Each tween carries the shared update and done callbacks, so the base delegate lists fire once
 * per target.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using DATASET = System.Collections.Generic.Dictionary<string, object>;

public class UITweenColor : UITween
{
    public Color StartVal;
    public Color EndVal;

    public List<UISprite> TweenObjMat = new List<UISprite>();
    public List<UILabel> TweenLabelMat = new List<UILabel>();
    public List<UITexture> TweenObjTexMat = new List<UITexture>();
    public List<SkinnedMeshRenderer> TweenSkinnedMeshMat = new List<SkinnedMeshRenderer>();
    public List<MeshRenderer> TweenMeshMat = new List<MeshRenderer>();

    protected override void _formSequence()
    {
        // Built fresh on each call; EndTween in the base class disposes the old one.
        _seq = new Sequence();
        _seq.loops = NumberOfLoops;
        _seq.loopType = Loop;
        // With KillOnComplete set, HOTween also disposes the sequence on completion.
        _seq.autoKillOnComplete = KillOnComplete;

        // Inserting at Delay makes every target start together rather than one after another.
        for (int i = 0; i < TweenObjMat.Count; i++)
        {
            _seq.Insert(Delay, HOTween.To(TweenObjMat[i],
                                         Duration,
                                         new TweenParms().Prop(TweenPropertyName, EndVal)
                                                         .OnUpdate(_tweenUpdate)
                                                         .OnComplete(_tweenDone)
                                                         .Ease(EaseType)));
        }

        // Labels use the same property name and end colour as sprites.
        for (int i = 0; i < TweenLabelMat.Count; i++)
        {
            _seq.Insert(Delay, HOTween.To(TweenLabelMat[i],
                                         Duration,
                                         new TweenParms().Prop(TweenPropertyName, EndVal)
                                                         .OnUpdate(_tweenUpdate)
                                                         .OnComplete(_tweenDone)
                                                         .Ease(EaseType)));
        }

        // Textures are tweened the same way, so the property must exist on this type too.
        for (int i = 0; i < TweenObjTexMat.Count; i++)
        {
            _seq.Insert(Delay, HOTween.To(TweenObjTexMat[i],
                                         Duration,
                                         new TweenParms().Prop(TweenPropertyName, EndVal)
                                                         .OnUpdate(_tweenUpdate)
                                                         .OnComplete(_tweenDone)
                                                         .Ease(EaseType)));
        }

        // Each material on the renderer is a separate tween target, so a renderer with 3 materials
        // adds 3 tweens.
        for (int i = 0; i < TweenSkinnedMeshMat.Count; i++)
        {
            // Renderer.materials hands back this renderer's own material instances, so the shared
            // material is not changed.
            for (int j = 0; j < TweenSkinnedMeshMat[i].materials.Length; j++)
            {
                _seq.Insert(Delay, HOTween.To(TweenSkinnedMeshMat[i].materials[j],
                                         Duration,
                                         new TweenParms().Prop(TweenPropertyName, EndVal)
                                                         .OnUpdate(_tweenUpdate)
                                                         .OnComplete(_tweenDone)
                                                         .Ease(EaseType)));
            }
        }

        // Plain mesh renderers are handled like skinned ones, material by material.
        for (int i = 0; i < TweenMeshMat.Count; i++)
        {
            for (int j = 0; j < TweenMeshMat[i].materials.Length; j++)
            {
                _seq.Insert(Delay, HOTween.To(TweenMeshMat[i].materials[j],
                                         Duration,
                                         new TweenParms().Prop(TweenPropertyName, EndVal)
                                                         .OnUpdate(_tweenUpdate)
                                                         .OnComplete(_tweenDone)
                                                         .Ease(EaseType)));
            }
        }
    }
}
