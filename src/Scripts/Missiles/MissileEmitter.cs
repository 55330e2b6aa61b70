/*
 * A plain class with no base type, no state and empty members.
 */
using UnityEngine;

namespace ComponentEngine
{
    public class MissileEmitter
    {
        public MissileEmitter() {

        }

        void Start()
        {

        }

        void Update()
        {
            
        }
    }
}
