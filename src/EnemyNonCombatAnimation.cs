/*
 * Base asset for an enemy's out-of-combat behaviour: it gives the enemy a weapon and handedness,
 * attaches hand props, fires a main animator trigger and can repeat an additive trigger on a
 * random timer. UpdateAnimation needs StartAnimation first, since that sets the enemy field and
 * the hashes; StopAnimation drops props and ends updates. Subclasses override these three and
 * share the enemy field and updateRequired flag. Trigger names come from enum member names via
 * ToString, so each member must match an animator parameter exactly.
 */
using UnityEngine;

public class EnemyNonCombatAnimation : ScriptableObject {

	/// <summary>
	/// Member names are hashed as trigger names, so renaming one breaks its trigger; values after
	/// NCCarve are implicit and continue from 32, so inserting a member before the end shifts the
	/// numbers that saved assets store.
	/// </summary>
	[Beebyte.Obfuscator.Skip]
	public enum AnimationTriggers {
		NCBarLean = 0,
		NCBarLeanDrink = 1,
		NCBarLeanDrinkRight = 2,
		NCSittingStool = 3,
		NCStandDrink = 4,
		NCStandDrinkRight = 5,
		NCGuitar = 6,
		NCDrums = 7,
		NCDanceIdle = 8,
		NCPoolIdle = 9,
		NCPoolLineUp = 10,
		NCSittingChair = 11,
		NCSittingBossChair = 12,
		NCSittingCouch = 13,
		NCToughGuyIdle1 = 14,
		NCToughGuyIdle2 = 15,
		NCGuitar2 = 16,
		NCTableLean = 17,
		NCTableLeanDrinkLeft = 18,
		NCTableLeanDrinkRight = 19,
		NCRailLean = 20,
		NCCookChop = 21,
		NCCookSniff = 22,
		NCStandardIdle = 23,
		NCWallLean = 24,
		NCTreadmill = 25,
		NCThreatenChoke = 26,
		NCThreatenChoked = 27,
		NCStandDrinkDrunk = 28,
		NCUprightSit = 29,
		NCBoxing = 30,
		NCCarve = 31,
		NCSaloonBarkeepCleaningGlass,
		NCSaloonBarkeepLeaning,
		NCSaloonCashier,
		NCSaloonChairSleeper,
		NCSaloonPatronLeaning,
		NCSaloonPianoPlayer,
		NCSaloonPokerPlayer1,
		NCSaloonPokerPlayer2,
		NCSaloonPokerPlayer3,
		NCSaloonSawing,
		NCSaloonSweeping,
		NCSaloonTub,
		NCAccordion,
		NCRepairLow,
		NCBriefDesk1,
		NCBriefDesk2,
		NCBriefDesk3,
		NCBed1,
		NCBed2,
		NCHighBackChair1,
		NCHighBackChair2,
		NCLunchTableSit1,
		NCLunchTableSit2,
		NCLunchTableSit3,
		NCObserving,
		NCMicrofichePose1,
		NCMicrofichePose2,
		NCOperating,
		NCSeatedLegCrossed,
		NCShower,
		NCStudent,
		NCTabletIdle,
		NCTeacherIdle,
		NCMedBed,
		NCVRBox,
		NCToilet
	}

	/// <summary>
	/// None turns the additive timer off in StartAnimation; every other name is hashed as a trigger
	/// name.
	/// </summary>
	[Beebyte.Obfuscator.Skip]
	public enum AdditiveAnimationTriggers {
		None = 0,
		NCADrink = 1,
		NCADrinkRight = 2,
		NCPoolComplain = 3,
		NCASmoking = 4,
		NCASmokingSittingCouch = 5,
		NCAStayBack = 6,
		NCADrinkDrunk = 7
	}

	public AnimationTriggers mainAnimation;

	/// <summary>
	/// Stays -1 until StartAnimation hashes mainAnimation.
	/// </summary>
	protected int mainAnimationHash = -1;

	public AdditiveAnimationTriggers additiveAnimation;

	protected int additiveAnimationHash = -1;

	/// <summary>
	/// When false, the additive trigger fires once and updates then stop.
	/// </summary>
	public bool reTriggerAdditiveAnimation = true;

	/// <summary>
	/// Seconds; each wait before the additive trigger is drawn between min and max.
	/// </summary>
	public float additiveAnimationFrequencyMin = 1f;

	public float additiveAnimationFrequencyMax = 3f;

	public WeaponInfo requiredWeaponInfo;

	public WeaponInfo requiredShieldInfo;

	public bool forceLeftHanded;

	public bool forceRightHanded;

	[System.Serializable]
	public class HandProp {
		public GameObject prop;

		public Vector3 localPosition;

		public Vector3 localRotation;

		/// <summary>
		/// When true, the left prop spawns only for left-handed enemies and the right prop only for
		/// right-handed ones.
		/// </summary>
		public bool handednessDependant = true;

		/// <summary>
		/// Parent choice: attachToBase wins and uses the root transform, otherwise attachToFingers
		/// picks the finger bone, otherwise the hand bone is used.
		/// </summary>
		public bool attachToFingers;

		public bool attachToBase;
	}

	public HandProp leftHandProp;

	public HandProp rightHandProp;

	/// <summary>
	/// A non-null instance stops AddHandProps from spawning a second copy.
	/// </summary>
	private GameObject leftHandPropInstance;

	private GameObject rightHandPropInstance;

	public bool dontUseNonCombatHold;

	public bool showStaticWeapon;

	public bool dontUseIfNoSittingWeapon;

	public bool forceBlinkFace;

	public bool limitScale;

	public bool shrinkCapsule;
	
	public bool canHeadLook = true;

	public Enemy.ExtraObject[] extraObjects;
	
	public float scaleMin = 0.925f;
	
	public float scaleMax = 1.03f;

	[System.NonSerialized]
	public bool hasStarted;

	/// <summary>
	/// Gates UpdateAnimation; most subclasses set it in StartAnimation and clear it in
	/// StopAnimation.
	/// </summary>
	protected bool updateRequired = true;

	protected float timeUntilAdditiveAnimation;

	protected Enemy enemy;
	
	/// <summary>
	/// Spawns each configured prop once, parents it and places it at its local offset. Impact
	/// effects are disabled and any rigidbody is made kinematic so the prop follows the bone
	/// without physics until DropHandProps releases it.
	/// </summary>
	public virtual void AddHandProps(Transform leftHand, Transform rightHand, Transform leftFingers, Transform rightFingers, Transform rootTransform, bool isLeftHanded) {

		if (leftHandPropInstance == null) {
			if (leftHandProp != null && leftHandProp.prop != null) {
				if (!leftHandProp.handednessDependant || isLeftHanded) {
					leftHandPropInstance = GameObject.Instantiate( leftHandProp.prop );
					Transform newTrans = leftHandPropInstance.transform;
					newTrans.parent = leftHandProp.attachToBase ? rootTransform : leftHandProp.attachToFingers ? leftFingers : leftHand;
					newTrans.localPosition = leftHandProp.localPosition;
					newTrans.localRotation = Quaternion.Euler( leftHandProp.localRotation );

					ImpactEffects imp = leftHandPropInstance.GetComponent<ImpactEffects>();
					if (imp) {
						imp.enabled = false;
					}

					Rigidbody rb = leftHandPropInstance.GetComponent<Rigidbody>();
					if (rb) {
						rb.isKinematic = true;
					}
				}
			}
		}

		if (rightHandPropInstance == null) {
			if (rightHandProp != null && rightHandProp.prop != null) {
				if (!rightHandProp.handednessDependant || !isLeftHanded) {
					rightHandPropInstance = GameObject.Instantiate( rightHandProp.prop );
					Transform newTrans = rightHandPropInstance.transform;
					newTrans.parent = rightHandProp.attachToBase ? rootTransform : rightHandProp.attachToFingers ? rightFingers : rightHand;
					newTrans.localPosition = rightHandProp.localPosition;
					newTrans.localRotation = Quaternion.Euler( rightHandProp.localRotation );
					
					ImpactEffects imp = rightHandPropInstance.GetComponent<ImpactEffects>();
					if (imp) {
						imp.enabled = false;
					}
					
					Rigidbody rb = rightHandPropInstance.GetComponent<Rigidbody>();
					if (rb) {
						rb.isKinematic = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Releases props into the world: impact effects come back on, rigidbodies become dynamic and
	/// the prop is unparented so it falls. The instance fields keep their references, so a later
	/// AddHandProps will not spawn new props.
	/// </summary>
	public virtual void DropHandProps() {
		if (leftHandPropInstance) {
			ImpactEffects imp = leftHandPropInstance.GetComponent<ImpactEffects>();
			if (imp) {
				imp.enabled = true;
			}

			Animator an = leftHandPropInstance.GetComponent<Animator>();
			if (an) {
				Destroy( an );
			}
			
			Rigidbody rb = leftHandPropInstance.GetComponent<Rigidbody>();
			if (rb) {
				rb.isKinematic = false;
			}
			leftHandPropInstance.transform.parent = null;
		}

		if (rightHandPropInstance) {
			ImpactEffects imp = rightHandPropInstance.GetComponent<ImpactEffects>();
			if (imp) {
				imp.enabled = true;
			}
			
			Rigidbody rb = rightHandPropInstance.GetComponent<Rigidbody>();
			if (rb) {
				rb.isKinematic = false;
			}
			rightHandPropInstance.transform.parent = null;
		}
	}

	/// <summary>
	/// Returns whether a weapon was given and reports a shield through hasShield. In UGC levels the
	/// asset's required weapon and shield are cleared and the enemy's own default strings are used
	/// instead.
	/// </summary>
	public virtual bool SetupWeapon(Enemy enemy, out bool hasShield) {
		this.enemy = enemy;

		bool haveWeapon = false;
		hasShield = false;
		
		if (GameManager.IsUGC) {
			requiredWeaponInfo = null;
			requiredShieldInfo = null;
			if (enemy.defaultWeaponString != null) {
				enemy.SetupWeapon( null, enemy.defaultWeaponString );
				haveWeapon = true;
			}
			if (enemy.defaultShieldString != null) {
				enemy.SetupShield( null, enemy.defaultShieldString );
				hasShield = true;
			}
		}

		if (forceLeftHanded) {
			enemy.SetHandedness( false );
		} else if (forceRightHanded) {
			enemy.SetHandedness( true );
		} else {
			// Passing !leftHanded follows the same convention as the forced branches, where false
			// goes with forceLeftHanded.
			enemy.SetHandedness( !enemy.leftHanded );
		}

		// MacheteTime swaps the required weapon for a machete and also skips the required shield;
		// a UGC weapon still takes priority.
		if (!haveWeapon && LevelModifiers.IsModifierSet( LevelModifiers.Modifier.MacheteTime )) {
			enemy.AddWeapon( EntityManager.GetMachete() );
			haveWeapon = true;
		} else {
			if (!haveWeapon && requiredWeaponInfo != null) {
				enemy.AddWeapon( requiredWeaponInfo );
				haveWeapon = true;
			}
			
			if (!hasShield && requiredShieldInfo) {
				enemy.AddWeapon( requiredShieldInfo );
				hasShield = true;
			}
		}
		return haveWeapon;
	}

	/// <summary>
	/// Only adds the hand props; unlike StartAnimation it fires no trigger and starts no timer.
	/// </summary>
	public virtual void DoAnimationSetupOnClient(Enemy enemy, Animator animator) {
		AddHandProps( enemy.handTransformLeft, enemy.handTransformRight, enemy.fingerTransformLeft, enemy.fingerTransformRight, enemy.transform, enemy.leftHanded );
	}

	public virtual void StartAnimation(Enemy enemy, Animator animator) {

		this.enemy = enemy;

		AddHandProps( enemy.handTransformLeft, enemy.handTransformRight, enemy.fingerTransformLeft, enemy.fingerTransformRight, enemy.transform, enemy.leftHanded );

		// Hash comes from the member's name, e.g. NCBarLean hashes the string "NCBarLean".
		mainAnimationHash = Animator.StringToHash( mainAnimation.ToString() );
		
		if (additiveAnimation != AdditiveAnimationTriggers.None) {
			additiveAnimationHash = Animator.StringToHash( additiveAnimation.ToString() );
			updateRequired = true;
		} else {
			updateRequired = false;
		}		
		enemy.SetAnimationTrigger( mainAnimationHash, true );
		timeUntilAdditiveAnimation = Random.Range( additiveAnimationFrequencyMin, additiveAnimationFrequencyMax );

		timeUntilAdditiveAnimation = Random.Range( additiveAnimationFrequencyMin, additiveAnimationFrequencyMax );
		
		// Enemies with a required weapon keep animating even when off screen.
		if (requiredWeaponInfo && animator) {
			animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		}
	}

	public virtual void StopAnimation(Animator animator) {
		DropHandProps();

		updateRequired = false;
	}

	/// <summary>
	/// Counts the additive timer down by frame time; with min 1 and max 3, a draw of 2 fires the
	/// trigger after about 2 seconds of updates.
	/// </summary>
	public virtual void UpdateAnimation(Animator animator) {
		if (updateRequired) {
			
			timeUntilAdditiveAnimation -= Time.deltaTime;

			if (timeUntilAdditiveAnimation < 0) {
				enemy.SetAnimationTrigger( additiveAnimationHash, true );

				if (reTriggerAdditiveAnimation) {
					timeUntilAdditiveAnimation = Random.Range( additiveAnimationFrequencyMin, additiveAnimationFrequencyMax );
				} else {
					updateRequired = false;
				}
			}
		}
	}
}
