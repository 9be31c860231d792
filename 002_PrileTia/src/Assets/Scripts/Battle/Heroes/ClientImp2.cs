/*
 * Drives a hero along its path and plays a wheel animation when its owner changes. SetPosition
 * places the hero at a fraction of CurrentPath and turns it toward a point a little further along
 * in its direction of travel. PlayerIndexChanged compares the old and new owner and picks a random
 * trigger name from GoodIconDegrees or BadIconDegrees. It fires that trigger on WheelAnimator and
 * raises the spawner event with a "comparebool" flag that tells whether the owner stayed the same.
 */
using System.Collections.Generic;
using Assets.Scripts.Battle.Heroes;
using UnityEngine;
using PrileTia.Nornelia.BattleLogic;

namespace Assets.Scripts.Battle.Heroes
{
    class ClientImp2 : ClientHero
    {
		public int FixedArrowDegree;
        public int RotationNumbers=1;
        public int Imp2SpawnerEventId = 147;


		public Animator WheelAnimator;
		public List<string> GoodIconDegrees = new List<string>();
		public List<string> BadIconDegrees = new List<string>();
		
        public override void SetPosition(float dist, float lookAhead = 0.1f)
        {
            if (CurrentPath != null)
            {
                // Point that will appear on screen
                Vector3 posObj = CurrentPath.GetPositionByPercentage(dist).FromVector3D();

                // Point that will appear on the lookAhead later
                Vector3 lookAheadPosObj =
                    CurrentPath.GetPositionByPercentage(dist + Mathf.Sign(_currentSpeed * _speedMultiplier) * lookAhead)
                        .FromVector3D();

                CachedTransform.position = posObj;

                // A lookAhead of zero only repositions and keeps the current facing.
                if (lookAhead > 0f)
                {
                    CachedTransform.LookAt(lookAheadPosObj);
                }
            }
        }

        public override void PlayerIndexChanged(BattleHeroPlayerIndexChangedArgs args)
        {
			var options = new DATASET();
			System.Random rnd = new System.Random();
			options["comparebool"] = false;
				// A bad trigger is drawn first, even when the owner stays the same, so
				// BadIconDegrees must not be empty; Next(0) returns 0 and indexing an empty list
				// throws.
				string wheelexpression = this.BadIconDegrees[rnd.Next(this.BadIconDegrees.Count)];
			if (args.NewPlayerIndex == args.OldPlayerIndex)
			{
				// The same owner index counts as the good outcome: the flag becomes true and a
				// trigger is drawn from GoodIconDegrees, which then must not be empty either.
				options["comparebool"] = true;
				wheelexpression = this.GoodIconDegrees[rnd.Next(this.GoodIconDegrees.Count)];
			}
			
			this.WheelAnimator.SetTrigger(wheelexpression);
			UIRaiseEvent.RaiseEventByIDParm(Imp2SpawnerEventId, options, base.gameObject);
		}
		
    }
}
