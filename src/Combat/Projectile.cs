/*
 * Mutable state of one in-flight spell projectile, which defaults to Firebolt's definition.
 */
using Microsoft.Xna.Framework;

namespace SpellCaster.Combat;

public class Projectile
{
    public Vector3 Position;
    public Vector3 Velocity;
    public float Age;
    public SpellDef Spell = SpellDef.Firebolt;
}
