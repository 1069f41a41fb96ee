/*
 * Holds Animator layer indices and animation state names for enemies as private constants; the
 * class has no other members.
 */
using UnityEngine;

public class EnemyAnimator : MonoBehaviour
{
	/// <summary>
	/// Layer indices 0 to 3 in the enemy Animator. Layer 2, the non-combat layer, is the one
	/// EnemyBenchPressAnimation queries by number.
	/// </summary>
	private const int AnimationLayerCombat = 0;
	private const int AnimationLayerImpact = 1;
	private const int AnimationLayerNonCombat = 2;
	private const int AnimationLayerNonCombatAdditive = 3;

	/// <summary>
	/// Idle and locomotion states, split by weapon hand and by thin or thick two-handed weapons.
	/// </summary>
	private const string AnimationIdleUnarmed = "unarmed_idle";
	private const string AnimationIdleArmedRight = "armed_idle";
	private const string AnimationIdleArmedLeft = "armed_idle_left";
	private const string AnimationIdleTwoHandedThin = "two_handed_thin_idle";
	private const string AnimationIdleTwoHandedThick = "two_handed_thick_idle";
	private const string AnimationWalk = "walk";
	private const string AnimationRun = "run";

	/// <summary>
	/// Attack states: two variants for each two-handed size, and right and left versions of the
	/// unarmed and throw attacks.
	/// </summary>
	private const string AnimationAttackUnarmedRight = "unarmed_attack";
	private const string AnimationAttackUnarmedLeft = "unarmed_attack_left";
	private const string AnimationAttackTwoHandedThin1 = "two_handed_thin_attack_overhead";
	private const string AnimationAttackTwoHandedThin2 = "two_handed_thin_attack_swipe";
	private const string AnimationAttackTwoHandedThick1 = "two_handed_thick_attack_overhead";
	private const string AnimationAttackTwoHandedThick2 = "two_handed_thick_attack_swipe";
	private const string AnimationAttackThrowRight = "throw";
	private const string AnimationAttackThrowLeft = "throw_left";

	/// <summary>
	/// Quick hit reactions, keyed by head or body and by the side struck.
	/// </summary>
	private const string AnimationImpactHeadFront = "head_impact_front_quick";
	private const string AnimationImpactHeadBack = "head_impact_back_quick";
	private const string AnimationImpactHeadRight = "head_impact_right_quick";
	private const string AnimationImpactHeadLeft = "head_impact_left_quick";
	private const string AnimationImpactBodyFront = "body_impact_front_quick";
	private const string AnimationImpactBodyBack = "body_impact_back_quick";
	private const string AnimationImpactBodyRight = "body_impact_right_quick";
	private const string AnimationImpactBodyLeft = "body_impact_left_quick";

	private const string AnimationOneHandFaceClutch = "one_hand_face_clutch";
	private const string AnimationTwoHandFaceClutch = "two_hand_face_clutch";

	/// <summary>
	/// Reactions to an arm cut, one per side.
	/// </summary>
	private const string AnimationArmCutReactionRight = "arc_cut_reaction_right";
	private const string AnimationArmCutReactionLeft = "arc_cut_reaction_left";

	/// <summary>
	/// Pickup states at three heights for each hand.
	/// </summary>
	private const string AnimationPickupLowRight = "pick_up_low";
	private const string AnimationPickupMiddleRight = "pick_up_middle";
	private const string AnimationPickupHighRight = "pick_up_high";
	private const string AnimationPickupLowLeft = "pick_up_low_left";
	private const string AnimationPickupMiddleLeft = "pick_up_middle_left";
	private const string AnimationPickupHighLeft = "pick_up_high_left";

	/// <summary>
	/// Non-combat activity states: paired sit and stand-up states for couch and stool, plus the
	/// guitar and drums states.
	/// </summary>
	private const string AnimationNCSittingCouch = "sitting_couch";
	private const string AnimationNCStandupCouch = "standup_couch";
	private const string AnimationNCSittingStool = "sitting_stool";
	private const string AnimationNCStandupStool = "standup_stool";
	private const string AnimationNCGuitar = "guitar";
	private const string AnimationNCDrums = "drums";
}
