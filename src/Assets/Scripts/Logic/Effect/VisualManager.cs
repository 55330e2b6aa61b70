/*
 * Schedules and ages timed presentation effects: particle prefabs, positioned sounds, camera shake
 * and temporarily hidden child objects. Each Play method checks its input, wraps it in a helper,
 * starts an asset load where one is needed and appends the helper to one of four linked lists.
 * Update and LateUpdate count down each helper's start delay, then activate the effect and count
 * down its lifetime before removing it. Asset load callbacks set the helpers' loaded flags and
 * objects, and the update passes act only once these are set. The static Instance refers to the
 * most recently constructed manager.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System;
using AssetEngine;
namespace ComponentEngine
{
	/// <summary>
	/// Per-sound state. The delay before playing and the remaining lifetime are both counted down
	/// in seconds. NotExistAsset is set when loading fails, so the update pass can discard the
	/// helper.
	/// </summary>
	public class SoundHelper
	{
		public AudioSource	audio_source;
		public SoundEffect sfx;
		public AudioClip clip;
		public bool asset_loaded;
		public float leave_start_time;
		public float leave_dead_time = 1;
		public bool is_playing;
		public GameObject audio_object;
		public bool NotExistAsset;
	}
	/// <summary>
	/// Per-shake state. After the start delay, the shake runs for leave_dead_time seconds, swinging
	/// along shock_angle once per cycle_time, with each cycle timed from change_time.
	/// </summary>
	public class ShockHelper
	{
		public ShockEffect source;
		public float leave_start_time;
		public float leave_dead_time = 1;
		public float shock_angle;
		public float cycle_time;
		public float change_time;
		public bool is_playing;
	}
	/// <summary>
	/// The bone is deactivated after leave_start_time seconds and reactivated after a further
	/// leave_end_time seconds.
	/// </summary>
	public class HideHelper
	{
		public GameObject bone;
		public float leave_start_time;
		public float leave_end_time = 1;
		public bool is_playing;
	}
    public class VisualManager
    {
        /// <summary>
        /// Load callback for particle prefabs. On success it marks the helper loaded and stores the
        /// prefab, which UpdateVisualEffect instantiates once the start delay has passed. On an
        /// error, asset_loaded is left unset.
        /// </summary>
        private class VisualAssetEvent : IAssetEvent
	    {
		    VisualHelper effect_helper;
		    public VisualAssetEvent(string file_name, VisualHelper effect_helper) : base(file_name, file_name)
		    {
			    this.effect_helper = effect_helper;
			    this.file_type = EAssetType.EEffect;
		    }

            public override bool OnAssetLoad(AssetInfo asset)
		    {
			    if (asset.error != null)
			    {
				    return false;
			    }
			    effect_helper.asset_loaded = true;
			    if (asset.assetObject != null)
			    {
				    effect_helper.prefab = asset.assetObject;
				    return true;
			    }
			    else
			    {
				    return false;
			    }
		    }
	    }

	    /// <summary>
	    /// Load callback for sounds. On an error it flags NotExistAsset, which makes
	    /// UpdateSoundEffect drop the helper once its delay ends. Otherwise it marks the helper
	    /// loaded and stores the clip if one came back.
	    /// </summary>
	    private class SoundAssetEvent : IAssetEvent
	    {
		    private SoundHelper sound_helper;

		    public SoundAssetEvent(string file_name, SoundHelper sound_helper) : base(file_name, file_name)
		    {
			    this.sound_helper = sound_helper;
			    this.file_type = EAssetType.EAudio;
		    }

            public override bool OnAssetLoad(AssetInfo asset)
		    {
			    if (asset.error != null)
			    {
				    sound_helper.NotExistAsset = true;
				    return false;
			    }
			    sound_helper.asset_loaded = true;
			    if (asset.assetObject != null)
			    {
				    sound_helper.clip = (AudioClip)(object)asset.assetObject;
				    return true;
			    }
			    else
			    {
				    return false;
			    }
		    }
	    }

        /// <summary>
        /// Each construction overwrites the static field, so Instance returns the most recently
        /// created manager.
        /// </summary>
        public VisualManager()
		{
			instance = this;
		}

		private static VisualManager instance = null;

		public static VisualManager Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>
		/// Only empties the four lists. Spawned effect objects, audio objects and hidden bones are
		/// left as they are, and no asset is unloaded.
		/// </summary>
		public void Free()
		{
			this.effects.Clear();
			this.sounds.Clear();
			this.shocks.Clear();
			this.hides.Clear();
		}

		public void Update()
		{
			this.UpdateVisualEffect();
			this.UpdateSoundEffect();
			this.UpdateHideEffect();
		}

		public void LateUpdate()
		{
			this.UpdateCameraShock();
		}

		/// <summary>
		/// Removes every action-type effect started for this unit and attack number. Effects
		/// already instantiated are destroyed and their asset unloaded; ones still waiting on their
		/// delay are dropped without an unload call.
		/// </summary>
		public void InterruptSkillVisual(DomeUnitCore unit, int attack_number)
		{
			LinkedListNode<VisualHelper> node = this.effects.First;
			while (node != null)
			{
				VisualHelper vh = node.Value;
				if (vh.Type == VisualType.EAction && vh.skill_helper != null && vh.skill_helper.master == unit && vh.skill_helper.attack_id == attack_number)
				{
					if (vh.entity != null)
					{
						GameObject.DestroyImmediate(vh.entity);
						ComponentUtils.UnLoadAsset.Invoke(vh.source.asset, false);
					}
					// The walk advances before removing, so it continues from the successor; every
					// update pass uses this pattern.
					var temp = node;
					node = node.Next;
					this.effects.Remove(temp);
				}
				else
				{
					node = node.Next;
				}
			}
		}

		/// <summary>
		/// These limits are squared distances from the local player, compared with sqrMagnitude.
		/// For example, a shake 25 units away gives 625, which is over 400, so it is skipped.
		/// </summary>
		public const float VisualDistanceLimitSqr = 50 * 50;

		public const float SoundDistanceLimitSqr = 50 * 50;

		public const float ShockDistanceLimitSqr = 20 * 20;

		private LinkedList<VisualHelper> effects = new LinkedList<VisualHelper>();
		private LinkedList<SoundHelper> sounds = new LinkedList<SoundHelper>();
		private LinkedList<ShockHelper> shocks = new LinkedList<ShockHelper>();
		private LinkedList<HideHelper> hides = new LinkedList<HideHelper>();

		/// <summary>
		/// Returns null for a null effect or one farther than 20 units from the local player.
		/// Otherwise it queues a helper whose start delay is the effect's start_point.
		/// </summary>
		public ShockHelper PlayShockEffect(Vector3 position, ShockEffect shock_effect)
		{
			if (shock_effect != null)
			{
				float distance = (position - DomeSceneCore.Instance.LocalPlayerUnit.Position.CurrPosition).sqrMagnitude;
				if (distance > ShockDistanceLimitSqr)
				{
					return null;
				}

				ShockHelper shock_helper = new ShockHelper();
				shock_helper.source = new ShockEffect(shock_effect);
				shock_helper.leave_start_time = shock_effect.start_point;
				this.shocks.AddLast(shock_helper);
				return shock_helper;
			}
			return null;
		}

		private void UpdateCameraShock()
		{
			LinkedListNode<ShockHelper> node = this.shocks.First;
			while (node != null)
			{
				ShockHelper shock_helper = node.Value;
				if (shock_helper.is_playing)
				{
					// While playing, leave_dead_time holds the shake's remaining lifetime, which
					// was set from valid_time at activation.
					shock_helper.leave_dead_time -= Time.deltaTime;
					if (shock_helper.leave_dead_time < 0)
					{
						var temp = node;
						node = node.Next;
						this.shocks.Remove(temp);
						continue;
					}
					else
					{
                        
						// pos is the fraction of the current cycle that has elapsed, and the
						// offset follows one full sine period per cycle. For example, shock_rate
						// 10 gives cycle_time 0.1 s; at 0.025 s pos is 0.25, so the camera is
						// pushed the full shock_range.
						float pos = (Time.time - shock_helper.change_time) / shock_helper.cycle_time;
						if (pos < 1.0f)
						{
							Camera cam = Camera.main;
							if (cam)
							{
                                float n_x = Mathf.Sin(pos * Mathf.PI * 2) * shock_helper.source.shock_range;
								// The direction is the camera's local right axis turned by
								// shock_angle about the view axis, then carried into world space
								// by the camera's rotation.
								Vector3 d = Quaternion.Euler(new Vector3(0, 0, shock_helper.shock_angle)) * Vector3.right;
                                d = cam.transform.rotation * d;
                                cam.transform.position += d * n_x;
							}
						}
						else
						{
                            // When a cycle ends, a new direction is picked with equal odds from
                            // -80 to 80 or from 170 to 350 degrees, and the cycle restarts.
                            if (UnityEngine.Random.Range(0,2)==0)
                            {
                                shock_helper.shock_angle = UnityEngine.Random.Range(-80f, 80f);
                            }
                            else
                            {
                                shock_helper.shock_angle = UnityEngine.Random.Range(170f, 350f);
                            }
                           
							shock_helper.change_time = Time.time;
						}
					}
				}
				else
				{
					shock_helper.leave_start_time -= Time.deltaTime;
					// On activation, the lifetime comes from valid_time and the cycle length from
					// shock_rate. With a shock_rate of zero, cycle_time is infinity, pos stays 0
					// and the camera does not move.
					if (shock_helper.leave_start_time < 0)
					{
						shock_helper.leave_dead_time = shock_helper.source.valid_time;
						shock_helper.change_time = Time.time;
						shock_helper.cycle_time = 1 / shock_helper.source.shock_rate;
                        if (UnityEngine.Random.Range(0, 2) == 0)
                        {
                            shock_helper.shock_angle = UnityEngine.Random.Range(-80f, 80f);
                        }
                        else
                        {
                            shock_helper.shock_angle = UnityEngine.Random.Range(170f, 350f);
                        }
						shock_helper.is_playing = true;
					}
				}
				node = node.Next;
			}
		}

		/// <summary>
		/// Builds a bundle from asset names; a null or empty name leaves that part out, and an
		/// empty binding keeps VisualEffect's own binding. The bundle is played with no bone map,
		/// so the binding is never looked up and root stays the anchor.
		/// </summary>
		public void PlaySpecialEffectBundle(Transform root, string visual_asset, string sound_asset, string binding, float valid_time)
		{
			EffectBundle bundle = new EffectBundle();
			if (visual_asset != null && visual_asset != string.Empty)
			{
				bundle.visual = new VisualEffect();
				bundle.visual.valid_time = valid_time;
				bundle.visual.asset = visual_asset;
				if (binding != string.Empty)
				{
					bundle.visual.binding = binding;
				}
			}
			if (sound_asset != null && sound_asset != string.Empty)
			{
				bundle.sound = new SoundEffect();
				bundle.sound.asset = sound_asset;
				bundle.sound.valid_time = valid_time;
			}
			this.PlayEffectBundle(root, null, bundle, VisualType.EOther);
		}

		/// <summary>
		/// Resolves the visual's binding to a bone from the map, falling back to the map's Root
		/// entry for names containing Clone. It then starts the visual, plays the sound when
		/// Random.value is at or below fSoundProbability, and starts a shake at the final bone's
		/// position.
		/// </summary>
		public void PlayEffectBundle(Transform bone,Dictionary<string, Transform> bones, EffectBundle vis, VisualType type, float extra_scale = 1)
		{
			if (bone == null || vis == null)
			{
				return;
			}
			// The literal checked here is one of the two binding values that UpdateVisualEffect
			// places without parenting, so no lookup is made for it.
			if ((vis.visual != null) && vis.visual.binding != string.Empty && vis.visual.binding!="不绑定" && bones != null)
			{
				if (bones.ContainsKey(vis.visual.binding))
				{
                	bone = bones[vis.visual.binding];
				}
				else
				{
					if (vis.visual.binding.Contains("Clone"))
					{
						bone = bones["Root"];
					}
				}
			}
            PlayVisualEffect(null, bone, vis.visual, type, extra_scale);
			if (UnityEngine.Random.value <= vis.fSoundProbability)
			{
                PlaySoundEffect(bone.gameObject, vis.sound);
			}
            PlayShockEffect(bone.position, vis.shock);
		}

		/// <summary>
		/// Returns null for a null bone or effect, or an empty asset name. Otherwise it records the
		/// bone's position, rotation and layer as they are now and requests the prefab load.
		/// Instantiation waits until both the load and the start_point delay are done. The returned
		/// helper is the handle StopVisualEffect takes.
		/// </summary>
		public VisualHelper PlayVisualEffect(SkillHelper skill_helper, Transform bone, VisualEffect effect,VisualType type, float extra_scale = 1)
		{
			if (bone == null || effect == null)
			{
				return null;
			}

			if (effect.asset == null || effect.asset.Length < 1)
			{
				return null;
			}

			VisualHelper vh = new VisualHelper();
            vh.Type = type;
            vh.iLayer = bone.gameObject.layer;
			vh.source = new VisualEffect(effect);
			vh.root = bone;
			vh.extra_scale = extra_scale;
			vh.leave_start_time = vh.source.start_point;
			vh.is_playing = false;
			vh.pos = bone.position;
			vh.rot = bone.rotation;
			vh.skill_helper = skill_helper;
			{
				VisualAssetEvent asset_event = new VisualAssetEvent(effect.asset, vh);
                ComponentUtils.LoadAsset.Invoke(asset_event, ComponentResource.EFFECT_DIR);
			}
			this.effects.AddLast(vh);
			return vh;
		}

		private void UpdateVisualEffect()
		{
			LinkedListNode<VisualHelper> node = this.effects.First;
			while (node != null)
			{
				VisualHelper effect_helper = node.Value;
				if (effect_helper.is_playing)
				{
                    
					// After binding_time seconds from spawning, a bound effect is unparented and
					// stays in world space where it is.
					if (effect_helper.root && effect_helper.source.binding_time > 0 && (Time.time - effect_helper.instance_time) > effect_helper.source.binding_time)
					{
						effect_helper.root = null;
                        effect_helper.entity.transform.parent = null;
					}

					// A valid_time of -1 keeps an effect until it is stopped. The exception is an
					// effect whose entity has been destroyed: its elapsed time at once exceeds -1,
					// so it is removed.
					if (effect_helper.source.valid_time != -1 || !effect_helper.entity)
					{
						if ((Time.time - effect_helper.instance_time) > effect_helper.source.valid_time)
						{
							GameObject.DestroyImmediate(effect_helper.entity);
							ComponentUtils.UnLoadAsset.Invoke(effect_helper.source.asset, false);
							LinkedListNode<VisualHelper> tmp_node = node;
							node = node.Next;
							this.effects.Remove(tmp_node);
							continue;
						}
					}
				}
				else
				{
					effect_helper.leave_start_time -= Time.deltaTime;
					if (effect_helper.leave_start_time < 0)
					{

						// If the delay has passed but the prefab is not ready, this is retried
						// each frame while leave_start_time keeps falling below zero.
						if (effect_helper.asset_loaded && effect_helper.prefab)
						{
							effect_helper.entity = GameObject.Instantiate(effect_helper.prefab) as GameObject;
                            // Only effects started from a bone on the UI layer get Layers.SetLayer
                            // applied to the spawned object.
                            if (effect_helper.iLayer==LayerMask.NameToLayer("UI"))
                            {
                                Layers.SetLayer(effect_helper.entity, effect_helper.iLayer);
                            }
                            
							// A destroyed root compares equal to null, so the pose recorded at
							// play time is used instead.
							if (effect_helper.root == null)
							{
								effect_helper.entity.transform.localScale = new Vector3(effect_helper.source.scale, effect_helper.source.scale, effect_helper.source.scale) * effect_helper.extra_scale;
								effect_helper.entity.transform.rotation = effect_helper.rot * Quaternion.Euler(effect_helper.source.euler);
								effect_helper.entity.transform.position = effect_helper.pos + effect_helper.rot * effect_helper.source.offset;
							}
							else
							{
								// These two binding values place the effect at the root's current
								// pose without parenting. Any other value parents it and applies
								// offset and euler locally.
								if (effect_helper.source.binding == "无" || effect_helper.source.binding == "不绑定" )
								{
									effect_helper.entity.transform.localScale = new Vector3(effect_helper.source.scale, effect_helper.source.scale, effect_helper.source.scale) * effect_helper.extra_scale;
									effect_helper.entity.transform.rotation = effect_helper.root.rotation * Quaternion.Euler(effect_helper.source.euler);
									effect_helper.entity.transform.position = effect_helper.root.position + effect_helper.root.rotation * effect_helper.source.offset;
								}
								else
								{
									effect_helper.entity.transform.parent = effect_helper.root;
									effect_helper.entity.transform.localScale = new Vector3(effect_helper.source.scale, effect_helper.source.scale, effect_helper.source.scale) * effect_helper.extra_scale;
									effect_helper.entity.transform.localRotation = Quaternion.Euler(effect_helper.source.euler);
									effect_helper.entity.transform.localPosition = effect_helper.source.offset;
								}
							}
							// Scales the start size, start speed and gravity of each particle
							// system by the entity's world x scale; for example, a scale of 2
							// doubles startSize. The entity's own system is skipped in the loop
							// and scaled once below, so each system is scaled exactly once.
							ParticleSystem[] pss = effect_helper.entity.GetComponentsInChildren<ParticleSystem>();
							if (pss != null)
							{
								for (int j = 0; j < pss.Length; ++j)
								{
									if (pss[j].gameObject == effect_helper.entity)
									{
										continue;
									}
									pss[j].startSize *= effect_helper.entity.transform.lossyScale.x;
									pss[j].startSpeed *= effect_helper.entity.transform.lossyScale.x;
									pss[j].gravityModifier *= effect_helper.entity.transform.lossyScale.x;
								}
							}
							var PS = effect_helper.entity.GetComponent<ParticleSystem>();
							if(PS)
							{
								PS.startSize *= effect_helper.entity.transform.lossyScale.x;
								PS.startSpeed *= effect_helper.entity.transform.lossyScale.x;
								PS.gravityModifier *= effect_helper.entity.transform.lossyScale.x;
							}

							effect_helper.is_playing = true;
						}
						// The first frame after the delay is stamped even if the prefab is not
						// ready yet, so the lifetime counts from the end of the delay rather than
						// from spawning.
						if (effect_helper.instance_time == -1.0f)
						{
							effect_helper.instance_time = Time.time;
						}
					}
				}
				node = node.Next;
			}
		}

		/// <summary>
		/// Does nothing for a helper that is no longer listed, such as one that has already
		/// expired. Otherwise it destroys the entity, releases the asset and unlists the helper.
		/// </summary>
		public void StopVisualEffect(VisualHelper effect_helper)
		{
			LinkedListNode<VisualHelper> node = this.effects.Find(effect_helper);
			if (node == null)
			{
				return;
			}
			GameObject.DestroyImmediate(node.Value.entity);
			ComponentUtils.UnLoadAsset.Invoke(node.Value.source.asset, false);
			this.effects.Remove(node);
		}
        
		/// <summary>
		/// Skips a null, empty or sentinel asset name, and any sound more than 50 units from the
		/// local player. Otherwise it creates an unparented GameObject with an AudioSource at go's
		/// current position, so the sound does not follow go.
		/// </summary>
		public SoundHelper PlaySoundEffect(GameObject go, SoundEffect sfx)
		{
			if (sfx == null || sfx.asset == null || sfx.asset == string.Empty || sfx.asset == "无" || sfx.asset.Length < 1)
			{
				return null;
			}

			float distance = (go.transform.position - DomeSceneCore.Instance.LocalPlayerUnit.Position.CurrPosition).sqrMagnitude;
			if (distance > SoundDistanceLimitSqr)
			{
				return null;
			}

			GameObject audio_object = new GameObject(string.Format("{0}_{1}", go.name, sfx.asset));
			audio_object.transform.position = go.transform.position;
			SoundHelper audio_helper = new SoundHelper();

			audio_helper.sfx = sfx;
			audio_helper.audio_object = audio_object;
			audio_helper.audio_source = audio_object.AddComponent<AudioSource>();
            audio_helper.audio_source.maxDistance = 25;
			audio_helper.leave_start_time = sfx.start_point;
			audio_helper.leave_dead_time = sfx.valid_time;
			audio_helper.is_playing = false;
			// LoadAsset is first tried with the file name without its extension. Only if that
			// returns false is the full asset name requested, each time with its own callback
			// object.
			if (!ComponentUtils.LoadAsset.Invoke(new SoundAssetEvent(Path.GetFileNameWithoutExtension(sfx.asset), audio_helper), ComponentResource.AUDIO_DIR))
            {
                ComponentUtils.LoadAsset.Invoke(new SoundAssetEvent(sfx.asset, audio_helper), ComponentResource.AUDIO_DIR);
			}

			this.sounds.AddLast(audio_helper);
			return audio_helper;
		}

		private void UpdateSoundEffect()
		{
			LinkedListNode<SoundHelper> node = this.sounds.First;
			while (node != null)
			{
				SoundHelper audio_helper = node.Value;
				if (audio_helper.is_playing)
				{
					// A valid_time of -1 keeps a sound until StopSoundEffect is called, unless its
					// AudioSource has been destroyed. In that case leave_dead_time, which started
					// at -1, goes negative at once.
					if (audio_helper.sfx.valid_time != -1 || !audio_helper.audio_source)
					{
						audio_helper.leave_dead_time -= Time.deltaTime;
						if (audio_helper.leave_dead_time < 0)
						{
                            if (audio_helper.audio_source)
                            {
                                audio_helper.audio_source.Stop();
                            }
							ComponentUtils.UnLoadAsset.Invoke(audio_helper.sfx.asset, false);
							GameObject.DestroyImmediate(audio_helper.audio_object);
							var temp=node;
							node = node.Next;
							this.sounds.Remove(temp);
							continue;
						}
					}
				}
				else
				{
					audio_helper.leave_start_time -= Time.deltaTime;
					if (audio_helper.leave_start_time < 0)
					{
						// A failed load discards the helper and its audio object once the delay
						// has passed.
						if (audio_helper.NotExistAsset)
						{
							GameObject.DestroyImmediate(audio_helper.audio_object);
							var temp = node;
							node = node.Next;
							this.sounds.Remove(temp);
							continue;
						}

						// If the asset loaded with no usable clip, or the source is disabled,
						// nothing plays, but the helper still enters the playing phase and ages
						// out by valid_time.
						if (audio_helper.asset_loaded)
						{
                            if (audio_helper.clip && audio_helper.audio_source && audio_helper.audio_source.enabled)
                            {
                                audio_helper.audio_source.clip = audio_helper.clip;
                                // Volume is read once at start, so later changes to fSoundVolume
                                // do not reach sounds already playing.
                                audio_helper.audio_source.volume = ComponentConfig.fSoundVolume;
                                audio_helper.audio_source.loop = audio_helper.sfx.is_loop;
                                audio_helper.audio_source.Play();
                            }
							audio_helper.is_playing = true;
						}
						
					}
				}
				node = node.Next;
			}
		}

		/// <summary>
		/// Stops and releases a sound in its delay or playing phase; a helper that is no longer
		/// listed is ignored.
		/// </summary>
		public void StopSoundEffect(SoundHelper sound_helper)
		{
			LinkedListNode<SoundHelper> node = this.sounds.Find(sound_helper);
			if (node == null)
			{
				return;
			}
			if (node.Value.audio_source)
			{
				node.Value.audio_source.Stop();
			}
			ComponentUtils.UnLoadAsset.Invoke(node.Value.sfx.asset, false);
			GameObject.DestroyImmediate(node.Value.audio_object);
			this.sounds.Remove(node);
		}

		/// <summary>
		/// Finds action.hide_bone under go and returns null if there is none. Otherwise it queues
		/// hiding the bone after hide_bone_start seconds, for hide_bone_time seconds.
		/// </summary>
		public HideHelper PlayHideEffect(GameObject go, Action action)
		{
			GameObject bone = ComponentUtils.FindGameObjectInChilds.Invoke(go, action.hide_bone);
			if (!bone)
			{
				return null;
			}
			HideHelper hide_helper = new HideHelper();
			hide_helper.bone = bone;
			hide_helper.leave_start_time = action.hide_bone_start;
			hide_helper.leave_end_time = action.hide_bone_time;
			this.hides.AddLast(hide_helper);
			return hide_helper;
		}

		private void UpdateHideEffect()
		{
			LinkedListNode<HideHelper> node = this.hides.First;
			while (node != null)
			{
				HideHelper hide_helper = node.Value;
				// A destroyed bone drops the entry without any reactivation.
				if (!hide_helper.bone)
				{
					var temp = node;
					node = node.Next;
					this.hides.Remove(temp);
					continue;
				}
				if (hide_helper.is_playing)
				{
					hide_helper.leave_end_time -= Time.deltaTime;
					// The bone is shown again and the entry dropped. If two entries hide the same
					// bone, the first to finish shows it again.
					if (hide_helper.leave_end_time<=0)
					{
						hide_helper.bone.SetActive(true);
						var temp = node;
						node = node.Next;
						this.hides.Remove(temp);
						continue;
					}
				}
				else
				{
					hide_helper.leave_start_time -= Time.deltaTime;
					if (hide_helper.leave_start_time <= 0)
					{
						hide_helper.bone.SetActive(false);
						hide_helper.is_playing = true;
					}
				}
				node = node.Next;
			}
		}
    }
}
