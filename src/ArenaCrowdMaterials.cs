/*
 * Picks the head and body material arrays for an arena challenge enemy type, from arrays set on
 * this component. GetAppearanceForEnemyType first turns Random into a concrete type through
 * EntityManager and then maps that type in a switch. Several types share one pair of arrays, and a
 * type with no case of its own gets the biker arrays. The arrays are handed out by reference, so a
 * caller that changes an element changes what this component holds.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ArenaCrowdMaterials : MonoBehaviour
{
	public Material[] bikerHeads;
	public Material[] bikerBodies;
	public Material[] bikerBossHeads;
	public Material[] bikerBossBodies;
	public Material[] boxerHeads;
	public Material[] boxerBodies;
	public Material[] discoHeads;
	public Material[] discoBodies;
	public Material[] discoBouncerHeads;
	public Material[] discoBouncerBodies;
	public Material[] discoBossHeads;
	public Material[] discoBossBodies;
	public Material[] prisonerHeads;
	public Material[] prisonerBodies;
	public Material[] prisonGuardHeads;
	public Material[] prisonGuardBodies;
	public Material[] pirateHeads;
	public Material[] pirateBodies;
	public Material[] pirateCaptainHeads;
	public Material[] pirateCaptainBodies;
	public Material[] darkPirateHeads;
	public Material[] darkPirateBodies;
	public Material[] chefHeads;
	public Material[] chefBodies;
	public Material[] pimpHeads;
	public Material[] pimpBodies;
	public Material[] extra;

	/// <summary>
	/// Both out parameters are assigned on every path, including the default one, so callers can
	/// read them without checking whether a case matched.
	/// </summary>
	public void GetAppearanceForEnemyType(Arena.ChallengeEnemy.Type type, out Material[] heads, out Material[] bodies)
	{
		// Random is replaced by a random basic appearance before the switch, so it never falls to
		// the default branch directly.
		if (type == Arena.ChallengeEnemy.Type.Random)
		{
			type = EntityManager.GetRandomBasicAppearance();
		}
		switch (type)
		{
		case Arena.ChallengeEnemy.Type.Biker:
			heads = bikerHeads;
			bodies = bikerBodies;
			break;
		case Arena.ChallengeEnemy.Type.BikerBoss:
			heads = bikerBossHeads;
			bodies = bikerBossBodies;
			break;
		case Arena.ChallengeEnemy.Type.Boxer:
			heads = boxerHeads;
			bodies = boxerBodies;
			break;
		case Arena.ChallengeEnemy.Type.Disco:
			heads = discoHeads;
			bodies = discoBodies;
			break;
		case Arena.ChallengeEnemy.Type.DiscoBouncer:
			heads = discoBouncerHeads;
			bodies = discoBouncerBodies;
			break;
		case Arena.ChallengeEnemy.Type.DiscoBoss:
			heads = discoBossHeads;
			bodies = discoBossBodies;
			break;
		case Arena.ChallengeEnemy.Type.Prisoner:
			heads = prisonerHeads;
			bodies = prisonerBodies;
			break;
		case Arena.ChallengeEnemy.Type.PrisonGuard:
			heads = prisonGuardHeads;
			bodies = prisonGuardBodies;
			break;
		// Riot guards reuse the prison guard arrays and have no pair of their own.
		case Arena.ChallengeEnemy.Type.PrisonRiotGuard:
			heads = prisonGuardHeads;
			bodies = prisonGuardBodies;
			break;
		// Muscle prisoners and big prisoners both reuse the plain prisoner arrays.
		case Arena.ChallengeEnemy.Type.MusclePrisoner:
			heads = prisonerHeads;
			bodies = prisonerBodies;
			break;
		case Arena.ChallengeEnemy.Type.BigPrisoner:
			heads = prisonerHeads;
			bodies = prisonerBodies;
			break;
		case Arena.ChallengeEnemy.Type.Pirate:
			heads = pirateHeads;
			bodies = pirateBodies;
			break;
		case Arena.ChallengeEnemy.Type.PirateCaptain:
			heads = pirateCaptainHeads;
			bodies = pirateCaptainBodies;
			break;
		case Arena.ChallengeEnemy.Type.DarkPirate:
			heads = darkPirateHeads;
			bodies = darkPirateBodies;
			break;
		// Blackbeard shares the dark pirate arrays.
		case Arena.ChallengeEnemy.Type.Blackbeard:
			heads = darkPirateHeads;
			bodies = darkPirateBodies;
			break;
		case Arena.ChallengeEnemy.Type.Chef:
		case Arena.ChallengeEnemy.Type.Cook:
			heads = chefHeads;
			bodies = chefBodies;
			break;
		case Arena.ChallengeEnemy.Type.Pimp:
			heads = pimpHeads;
			bodies = pimpBodies;
			break;
		// This branch catches every type without a case here, so an unmapped type is drawn as a
		// biker and the outputs are never left unset.
		default:
			heads = bikerHeads;
			bodies = bikerBodies;
			break;
		}
	}
}
