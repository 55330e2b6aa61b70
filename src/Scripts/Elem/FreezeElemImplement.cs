/*
 * Three control elements, for freeze, enchain and silence, share one pattern. On start each
 * creates its matching affair, gives it a frame window derived from the configured duration,
 * attaches it to the unit with the element's respect and squeeze groups, and then plays its visual
 * effect. The element's own completion is judged separately by update, from Time.time against the
 * start time. These constructors take the begin frame first, unlike the other element
 * implementations.
 */
using UnityEngine;

namespace ComponentEngine
{
    public sealed class FreezeElemImplement : ElemImplement
    {
        private uint beginFrameo;

        private float start_time;

        private float time;

        private int respect_group = 0;

        private int squeeze_group = 0;

        /// <summary>
        /// Both group numbers default to 0 but are always overwritten here from the element data.
        /// </summary>
        public FreezeElemImplement(uint begin_frameo, DomeUnitCore unit, FreezeElem elem)
        {
            this.unit = unit;
            this.beginFrameo = begin_frameo;
            this.elem_data = elem;
            this.time = elem.time;
            this.respect_group = elem.respect_group;
            this.squeeze_group = elem.squeeze_group;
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
                return ((FreezeElem)this.elem_data)._tex_id;
            }
        }

        public override void start()
        {
            FreezeAffair freezeAffair = new FreezeAffair();
            freezeAffair.iBeginFrameno = this.beginFrameo;
            // The duration in seconds is scaled by 10 and rounded up, so time 1.25 gives 12.5,
            // rounded to 13, and the affair is expected to end 13 frames after beginFrameo.
            freezeAffair.iExpectedFrameno = this.beginFrameo + (uint)Mathf.CeilToInt(this.time * 10f);
            // The begin and expected frame numbers are passed again alongside the affair, together
            // with both group values.
            this.unit.AttachAffair(freezeAffair, freezeAffair.iBeginFrameno, freezeAffair.iExpectedFrameno, this.respect_group, this.squeeze_group);
            // start_time is taken after the affair is attached, and update measures from this
            // moment, not from beginFrameo.
            this.start_time = Time.time;
            PlayVisualEffect();
        }

        /// <summary>
        /// Uses game time only; the affair attached in start is not consulted here.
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

    public sealed class EnchainElemImplement : ElemImplement
    {
        private uint beginFrameo;

        private float start_time;

        private float time;

        private int respect_group = 0;

        private int squeeze_group = 0;

        public EnchainElemImplement(uint begin_frameo, DomeUnitCore unit, EnchainElem elem)
        {
            this.unit = unit;
            this.beginFrameo = begin_frameo;
            this.elem_data = elem;
            this.time = elem.time;
            this.respect_group = elem.respect_group;
            this.squeeze_group = elem.squeeze_group;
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
                return ((EnchainElem)this.elem_data)._tex_id;
            }
        }

        public override void start()
        {
            EnchainAffair enchainAffair = new EnchainAffair();
            enchainAffair.iBeginFrameno = this.beginFrameo;
            // Same frame window as the freeze element: 0.5 seconds gives begin frame plus 5.
            enchainAffair.iExpectedFrameno = this.beginFrameo + (uint)Mathf.CeilToInt(this.time * 10f);
            // Attaching happens before start_time is recorded and before the visual effect plays,
            // as in the freeze element.
            this.unit.AttachAffair(enchainAffair, enchainAffair.iBeginFrameno, enchainAffair.iExpectedFrameno, this.respect_group, this.squeeze_group);
            this.start_time = Time.time;
            PlayVisualEffect();
        }

        public override bool update(float delta)
        {
            if (Time.time - this.start_time > this.time)
            {
                return true;
            }
            return false;
        }
    }

    public sealed class SilenceElemImplement : ElemImplement
    {
        private uint beginFrameo;

        private float start_time;

        private float time;

        private int respect_group = 0;

        private int squeeze_group = 0;

        public SilenceElemImplement(uint begin_frameo, DomeUnitCore unit, SilenceElem elem)
        {
            this.unit = unit;
            this.beginFrameo = begin_frameo;
            this.elem_data = elem;
            this.time = elem.time;
            this.respect_group = elem.respect_group;
            this.squeeze_group = elem.squeeze_group;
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
                return ((SilenceElem)this.elem_data)._tex_id;
            }
        }

        public override void start()
        {
            SilenceAffair silenceAffair = new SilenceAffair();
            silenceAffair.iBeginFrameno = this.beginFrameo;
            // Frame window as above, so 2 seconds gives begin frame plus 20.
            silenceAffair.iExpectedFrameno = this.beginFrameo + (uint)Mathf.CeilToInt(this.time * 10f);
            this.unit.AttachAffair(silenceAffair, silenceAffair.iBeginFrameno, silenceAffair.iExpectedFrameno, this.respect_group, this.squeeze_group);
            this.start_time = Time.time;
            PlayVisualEffect();
        }

        /// <summary>
        /// Finishes when Time.time passes start_time plus time, whatever the silence affair's frame
        /// window says.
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
