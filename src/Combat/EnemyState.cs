/*
 * Enumerates the states an enemy can be in, from idling through chasing to dying.
 */
namespace SpellCaster.Combat;

public enum EnemyState { Idle, Chase, Dying }
