/*
 * Tracks a health value for an object, can drain it over time, and removes the object once health
 * falls to or below a minimum. Hit records the attacker and lets an OnHit handler cancel the
 * damage through a ref flag before subtracting it. Update applies the bleed first. Then, if health
 * is at or below MinHealth, it marks the object for deletion and raises the static OnKilled
 * handler with the last attacker.
 */
using CreamXEngine.Core;
using CreamXEngine.Components;
using CreamXEngine;
using CreamXEngine.Engine.Attributes;
using CreamXEngine.Content;

namespace CreamXComponentPack
{
    public delegate void OnHitHandler(CreamXObject obj, ref bool dodamage);
    public delegate void OnKilledHandler(CreamXObject ourObject, CreamXObject killedBy);

    [CreamXComponent("HealthComponent")]
    public class HealthComponent : CreamXComponent
    {
        float _health;
        public float _maxHealth;
        public float _minHealth;
        bool _bleedHealth;
        float _bleedRate;
        public CreamXObject lastHitBy;

        /// <summary>
        /// Empty default, so OnKilled can be invoked in Update without a null check.
        /// </summary>
        public static void ThisOnKilled(CreamXObject ourObject, CreamXObject killedBy)
        {
        }
        /// <summary>
        /// Static, so assigning a handler here changes the kill notification for every health
        /// component.
        /// </summary>
        public static OnKilledHandler OnKilled = ThisOnKilled;
        public OnHitHandler OnHit;

        public HealthComponent() { }

        public override void OnRegister()
        {
            Enabled = true;
            base.OnRegister();
        }

        [CreamXComponentProperty("Health")]
        public float Health
        {
            get
            {
                return _health;
            }
            set
            {
                _health = value;
            }
        }

        [CreamXComponentProperty("MinHealth")]
        public float MinHealth
        {
            get
            {
                return _minHealth;
            }
            set
            {
                _minHealth = value;
            }
        }

        [CreamXComponentProperty("MaxHealth")]
        public float MaxHealth
        {
            get
            {
                return _maxHealth;
            }
            set
            {
                _maxHealth = value;
            }
        }

        [CreamXComponentProperty("BleedHealth")]
        public bool BleedHealth
        {
            get
            {
                return _bleedHealth;
            }
            set
            {
                _bleedHealth = value;
            }
        }

        [CreamXComponentProperty("BleedRate")]
        public float BleedRate
        {
            get
            {
                return _bleedRate;
            }
            set
            {
                _bleedRate = value;
            }
        }

        public override void Update(float elapsed)
        {
            if (BleedHealth)
            {
                // With BleedRate 2 and elapsed 0.5, one point is removed per update. Health is not
                // clamped to MaxHealth or MinHealth.
                Health -= BleedRate * elapsed;
            }

            // This check is not latched, so OnKilled is raised on every Update that runs while
            // Health stays at or below MinHealth.
            if (Health <= MinHealth)
            {
                SceneObject.MarkForDelete = true;
                // lastHitBy is still null if Hit was never called, for example when the object
                // dies from bleeding alone.
                OnKilled(SceneObject, lastHitBy);
            }

            base.Update(elapsed);
        }

        public void Hit(float amount, CreamXObject obj)
        {
            // The attacker is recorded even when the handler cancels the damage.
            lastHitBy = obj;
            bool dodamage = true;
            // The handler may set dodamage to false to cancel the hit; if no handler is attached,
            // the damage always applies.
            if (OnHit != null)
            {
                OnHit(obj, ref dodamage);
            }
            if (dodamage == true)
                Health -= amount;
        }
        public bool IsDead
        {
            get
            {
                return _health <= _minHealth;
            }
        }
    }
}
