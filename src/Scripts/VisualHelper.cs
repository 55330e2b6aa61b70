/*
 * EffectBundle groups a visual, a sound and a shock effect with a sound probability that defaults
 * to 1.1. VisualHelper holds the per-instance state of one visual effect: its source, parent root,
 * loaded prefab and spawned entity, placement, timing, type and layer. Both are plain field
 * holders without behaviour.
 */
using UnityEngine;
using AssetEngine;

namespace ComponentEngine
{
    /// <summary>
    /// visual, sound and shock effect bundle
    /// </summary>
    public class EffectBundle
    {
        public VisualEffect visual;
        public SoundEffect sound;
        public ShockEffect shock;
        public float fSoundProbability = 1.1f;
    }

    /// <summary>
    /// visual effect asset
    /// </summary>
    public class VisualHelper
    {
        public VisualEffect source;
        public Transform root;
        public bool binding;
        public bool asset_loaded;
        
        public Object prefab;
        public GameObject entity;
        
        public float leave_start_time;
        public float extra_scale = 1;

        public bool is_playing;

        public Vector3 pos;
        public Quaternion rot;

        public SkillHelper skill_helper;
        public VisualType Type;
        public int iLayer;
        public float instance_time = -1.0f;
    }
}
