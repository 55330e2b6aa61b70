/*
 * Serializable data records for the visual, sound and shock effects of an action, each timed by
 * start_point within that action and by valid_time. Every type has a copy constructor that copies
 * its fields one by one, so a new field must also be added there to survive copying.
 */
using System;
using UnityEngine;

[Serializable, Name("特效", 0)]
public class VisualEffect
{
	/// <summary>
	/// This counter is shared by all instances and never reset. It is incremented before
	/// formatting, so the first default-constructed effect is named 特效1 and the next one 特效2.
	/// </summary>
	public static int vfx_counter = 0;
	
    public VisualEffect()
    {
        this.name = string.Format("特效{0}",  ++vfx_counter);
    }

    public VisualEffect(string name)
    {
        this.name = name;
    }

    /// <summary>
    /// offset and euler are Vector3 structs, so the copy gets its own values rather than shared
    /// ones.
    /// </summary>
    public VisualEffect(VisualEffect source)
    {
        this.name = source.name;
        this.asset = source.asset;
        this.start_point = source.start_point;
        this.valid_time = source.valid_time;
        this.binding = source.binding;
        this.scale = source.scale;  
        this.binding_time = source.binding_time;
        this.offset = source.offset;
        this.euler = source.euler;
    }

    public String name;

    public string asset; //模型名

    public float start_point; //在动作中的开始时间

    public float scale = 1;

    public float valid_time = 1.0f;

    public string binding = "无"; //绑点位置

    public float binding_time = -1; //绑定时间

    public Vector3 offset = Vector3.zero;

    public Vector3 euler = Vector3.zero;
}

[Serializable]
public class SoundEffect
{
    public SoundEffect()
    {
    }

    public SoundEffect(SoundEffect source)
    {
        this.name = source.name;
        this.asset = source.asset;
        this.start_point = source.start_point;
        this.valid_time = source.valid_time;
        this.is_loop = source.is_loop;
    }

    public String name;

    public string asset; //音效名

    public float start_point; //在动作中的开始时间

    public bool is_loop;

    public float valid_time = 1.0f;
}

[Serializable]
public class ShockEffect
{
    public ShockEffect()
    { 
    }

    public ShockEffect(ShockEffect source)
    {
        this.name = source.name;
        this.start_point = source.start_point;
        this.valid_time = source.valid_time;
        this.shock_rate = source.shock_rate;
        this.shock_range = source.shock_range;
    }

    public String name;

    public float start_point; //在动作中的开始时间

    public float shock_range;

    public float valid_time = 1.0f;

    public float shock_rate = 1.0f;
}
