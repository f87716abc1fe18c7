/*
 * Spawns copies of a named scene object at the owning object's position, one per interval, until a
 * set number have been made. While fewer than Count have been emitted, each Update adds the
 * elapsed time to a timer. Once the timer passes Rate, it is reset, ObjectToEmit is cloned and
 * registered with the current scene, the clone is moved to the owner's position, and the emitted
 * count goes up by one.
 */
using CreamXEngine.Core;
using CreamXEngine.Components;
using CreamXEngine;
using CreamXEngine.Engine.Attributes;
using CreamXEngine.Content;
using Microsoft.Xna.Framework;

namespace CreamXComponentPack
{
    [CreamXComponent("EmitterComponent")]
    public class EmitterComponent : CreamXComponent
    {
        int _currentCount;
        string _objectToEmit;
        float _rate;
        float _count;
        /// <summary>
        /// Time gathered since the last spawn. It is set back to zero rather than reduced by Rate,
        /// so any time past the threshold is dropped.
        /// </summary>
        public float _timer;

        public EmitterComponent() { }

        public override void OnRegister()
        {
            Enabled = true;
            base.OnRegister();
        }

        [CreamXComponentProperty("ObjectToEmit")]
        public string ObjectToEmit
        {
            get
            {
                return _objectToEmit;
            }
            set
            {
                _objectToEmit = value;
            }
        }

        [CreamXComponentProperty("Rate")]
        public float Rate
        {
            get
            {
                return _rate;
            }
            set
            {
                _rate = value;
            }
        }

        [CreamXComponentProperty("Count")]
        public float Count
        {
            get
            {
                return _count;
            }
            set
            {
                _count = value;
            }
        }

        public int CurrentCount
        {
            get
            {
                return _currentCount;
            }
            set
            {
                _currentCount = value;
            }
        }
        public override void Update(float elapsed)
        {
            // With Count 3, spawns happen while CurrentCount is 0, 1 and 2; after that the timer
            // stops advancing.
            if (CurrentCount < Count)
            {
                _timer += elapsed;
                // The comparison is strict. With Rate 0.5 and 0.25 elapsed per frame, the timer
                // reaches exactly 0.5 on the second frame but spawns only on the third, at 0.75.
                if (_timer > _rate)
                {
                    _timer = 0;
                    CreamXObject obj = CurrentScene.CreateClone(ObjectToEmit);
                    CurrentScene.RegisterObject(obj);
                    obj.SetPosition(SceneObject.Position);
                    CurrentCount += 1;
                }
            }
            base.Update(elapsed);
        }
    }
}
