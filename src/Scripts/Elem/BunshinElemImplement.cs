/*
 * Two timed element implementations that only play their visual effect on start, then report
 * completion once game time since start exceeds the duration copied from their element data. start
 * must run before update, because update measures from start_time.
 */
using UnityEngine;

namespace ComponentEngine
{
    public sealed class BunshinElemImplement : ElemImplement
    {
        private float time;

        private float start_time;

        private uint iBeginFrameo;

        public int iValue;

        public BunshinElemImplement(BunshinElem bunshinElem, DomeUnitCore unit, uint begin_frameo)
        {
            this.elem_data = bunshinElem;
            this.unit = unit;
            this.iBeginFrameo = begin_frameo;
            this.time = bunshinElem.time;
        }

        public override float Duration
        {
            get
            {
                return this.time;
            }
        }
        /// <summary>
        /// The cast holds because the constructor only stores a BunshinElem in elem_data.
        /// </summary>
        public override int TexId
        {
            get
            {
                return ((BunshinElem)this.elem_data)._tex_id;
            }
        }

        public override void start()
        {
            this.start_time = Time.time;
            PlayVisualEffect();
        }

        /// <summary>
        /// delta is ignored and timing comes from Time.time. With time 2 started at 10.0, this
        /// returns true on the first update after 12.0, while a time of -1 finishes on the first
        /// update because elapsed time is never negative.
        /// </summary>
        public override bool update(float delta)
        {
            if (Time.time - this.start_time > this.time)
            {
                return true;
            }
            return false;
        }
    }

    public sealed class InvisableElemImplement : ElemImplement
    {
        private float time;

        private float start_time;

        private uint iBeginFrameo;

        public int iValue;

        public InvisableElemImplement(InvisableElem invisableElem, DomeUnitCore unit, uint begin_frameo)
        {
            this.elem_data = invisableElem;
            this.unit = unit;
            this.iBeginFrameo = begin_frameo;
            this.time = invisableElem.time;
        }

        public override float Duration
        {
            get
            {
                return this.time;
            }
        }

        public override int TexId
        {
            get
            {
                return ((InvisableElem)this.elem_data)._tex_id;
            }
        }

        public override void start()
        {
            this.start_time = Time.time;
            PlayVisualEffect();
        }

        /// <summary>
        /// Same rule as the Bunshin element: it is done once Time.time minus start_time is strictly
        /// greater than time.
        /// </summary>
        public override bool update(float delta)
        {
            if (Time.time - this.start_time > this.time)
            {
                return true;
            }
            return false;
        }
    }
}
