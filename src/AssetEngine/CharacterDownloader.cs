/*
 * Loads a character's body model, an optional animation source and its parts through AssetManager,
 * keeps every result in static pools shared by all instances, and later builds a GameObject from
 * whatever the pools hold. DownloadCharacter or DownloadElements starts a new configuration and
 * requests each asset that is neither pooled nor recorded as failed. Each load callback stores the
 * asset and, if it belongs to the current configuration, lowers the wait count. Callers poll
 * IsDone and then call GetCurrCharacterObject, which clones the model, adds the animation clips,
 * attaches the parts and resets the configuration. Static helpers attach skin parts by category
 * name and mounted parts under the bone of the same name, and ChangeCharacterElement queues a part
 * change for a character already in the scene.
 */
using System.Collections.Generic;
using UnityEngine;
using ComponentEngine;

namespace AssetEngine
{
	// 角色下载器: 加载角色模型、动作与部件(头部, 衣服, 武器, 翅膀, 祥云), 再组装成角色 GameObject
	// 部件资源名以部位开头: tb_ yf_ wq_ cb_ xy_
	public class CharacterDownloader
	{
		/// <summary>
		/// Request handle carrying the serial of the configuration that issued it, so a late result
		/// from a replaced configuration still fills the pools but leaves the current wait count
		/// alone.
		/// </summary>
		private class CharacterAssetEvent : IAssetEvent
		{
			private CharacterDownloader downloader;
			private int iSerial;

			public CharacterAssetEvent(CharacterDownloader downloader, int serial, string asset, string category, EAssetReleaseOpportunity level)
				: base(asset, asset)
			{
				this.downloader = downloader;
				iSerial = serial;
				file_type = EAssetType.EActor;
				file_level = level;
				// True for parts and false for the body model or the animation asset, which are
				// requested with a null category.
				isCharacterElem = category != null;
				strCategory = category;
			}

			public string strCategory;	//null 为模型本体

			/// <summary>
			/// Every result, failures included, goes to the owning downloader; only the return
			/// value reflects the error.
			/// </summary>
			public override bool OnAssetLoad(AssetInfo asset)
			{
				downloader.OnAssetLoad(iSerial, this, asset);
				return asset.error == null;
			}
		}

		private static Dictionary<string, Object> modelPool = new Dictionary<string, Object>();					//已加载的模型与动作
		private static Dictionary<string, ElementAsset> elementPool = new Dictionary<string, ElementAsset>();	//已加载的部件
		/// <summary>
		/// Names whose load returned no object; Request skips them for every instance, and neither
		/// FreeData overload clears this set.
		/// </summary>
		private static HashSet<string> failedAsset = new HashSet<string>();

		//当前加载的配置
		private int iSerial = 0;
		/// <summary>
		/// Outstanding requests of the current configuration; IsDone reports true once it reaches
		/// zero.
		/// </summary>
		private int iWaitCount = 0;
		private string strCurrModel;
		private string strCurrAnimations;
		private Dictionary<string, CharacterElement> currElements;
		private Vector3 currPos;
		private Vector3 currDir;

		/// <summary>
		/// Returns false and requests nothing when model is null or empty. Example: model already
		/// pooled, animations not pooled, two parts of which one is pooled, so the wait count ends
		/// at 2.
		/// </summary>
		public bool DownloadCharacter(EAssetReleaseOpportunity level, string model, string animations, Dictionary<string, CharacterElement> elements, Vector3 pos, Vector3 dir)
		{
			if (string.IsNullOrEmpty(model))
				return false;

			NewConfiguration(model, elements);
			// Assigned after NewConfiguration because NewConfiguration resets it to null.
			strCurrAnimations = animations;
			currPos = pos;
			currDir = dir;
			// Only assets not yet pooled are requested, so a fully cached character is done at
			// once.
			if (!modelPool.ContainsKey(model))
				Request(model, null, level);
			if (!string.IsNullOrEmpty(animations) && !modelPool.ContainsKey(animations))
				Request(animations, null, level);
			RequestElements(elements, level);
			return true;
		}

		/// <summary>
		/// Loads parts without a body, always at EResetScene; GetCurrCharacterObject then returns
		/// null, so the only effect is filling elementPool.
		/// </summary>
		public bool DownloadElements(Dictionary<string, CharacterElement> elements)
		{
			if (elements == null || elements.Count == 0)
				return false;

			NewConfiguration(null, elements);
			RequestElements(elements, EAssetReleaseOpportunity.EResetScene);
			return true;
		}

		public bool IsDone()
		{
			// Also true before any download, since the count starts at zero.
			return iWaitCount <= 0;
		}

		public void FreeCurrLoadConfiguration()
		{
			NewConfiguration(null, null);
		}

		// 用已加载的资源组装当前配置的角色; 只加载部件时返回 null
		public GameObject GetCurrCharacterObject(int iRealId)
		{
			// Parts-only configuration: nothing to assemble, but the state is still reset.
			if (strCurrModel == null)
			{
				FreeCurrLoadConfiguration();
				return null;
			}

			Object asset;
			// Falls back to an empty GameObject when the model failed or is not a GameObject, so a
			// character is returned whenever a model name is set. Model "hero" with id 7 is named
			// "hero_7".
			GameObject character = modelPool.TryGetValue(strCurrModel, out asset) && asset is GameObject ? (GameObject)Object.Instantiate(asset) : new GameObject();
			character.name = string.Format("{0}_{1}", strCurrModel, iRealId);
			character.transform.position = currPos;
			character.transform.eulerAngles = currDir;

			// Clips from the animation source's Animation component are added by name to the
			// character's own, and an Animation component is created if the model lacks one.
			if (strCurrAnimations != null && modelPool.TryGetValue(strCurrAnimations, out asset) && asset is GameObject)
			{
				Animation src = ((GameObject)asset).GetComponent<Animation>();
				if (src != null)
				{
					Animation dest = character.GetComponent<Animation>() ?? character.AddComponent<Animation>();
					foreach (AnimationState state in src)
						dest.AddClip(state.clip, state.name);
				}
			}

			// Skin parts go on first through Generate; each remaining part is then hung on its
			// bone through GenerateModel with no unit.
			if (currElements != null)
			{
				Generate(character, currElements);
				foreach (CharacterElement element in currElements.Values)
				{
					if (!element.isSkinElement)
						GenerateModel(null, character, element);
				}
			}
			// After this a second call returns null until a new download sets a model.
			FreeCurrLoadConfiguration();
			return character;
		}

		public void FreeData(string asset)
		{
			// failedAsset is left untouched, so a failed name is still never requested again.
			modelPool.Remove(asset);
			elementPool.Remove(asset);
		}

		public void FreeData()
		{
			modelPool.Clear();
			elementPool.Clear();
		}

		private void NewConfiguration(string model, Dictionary<string, CharacterElement> elements)
		{
			// Requests still in flight carry the old serial and from now on no longer lower the
			// wait count.
			iSerial++;	//旧配置未返回的资源不再计数
			iWaitCount = 0;
			strCurrModel = model;
			strCurrAnimations = null;
			currElements = elements;
		}

		private void RequestElements(Dictionary<string, CharacterElement> elements, EAssetReleaseOpportunity level)
		{
			if (elements == null)
				return;
			foreach (CharacterElement element in elements.Values)
			{
				// Skips empty slots (no bundle name) and parts already pooled.
				if (!string.IsNullOrEmpty(element.strAssetBundleName) && !elementPool.ContainsKey(element.strAssetBundleName))
					Request(element.strAssetBundleName, element.strCategory, level);
			}
		}

		private void Request(string asset, string category, EAssetReleaseOpportunity level)
		{
			// Failed assets are neither requested nor counted, so they cannot keep IsDone false.
			if (failedAsset.Contains(asset))
				return;
			iWaitCount++;
			AssetManager.Instance.LoadAsset(new CharacterAssetEvent(this, iSerial, asset, category, level), Resource.ACTOR_DIR);
		}

		private void OnAssetLoad(int serial, CharacterAssetEvent req, AssetInfo asset)
		{
			// A null object marks a failure. A null category (body or animation asset) goes to
			// modelPool; a part goes to elementPool, flagged as a skin part unless its category is
			// in notSkinElement.
			if (asset.assetObject == null)
				failedAsset.Add(req.AssetName);
			else if (req.strCategory == null)
				modelPool[req.AssetName] = asset.assetObject;
			else
				elementPool[req.AssetName] = new ElementAsset(!CharacterElement.notSkinElement.Contains(req.strCategory)) { rendererObject = asset.assetObject };

			// The guard keeps the count from going negative.
			if (serial == iSerial && iWaitCount > 0)
				iWaitCount--;
		}

		// 换上皮肤部件(头部, 衣服, 武器): 挂在根节点下, 以部位命名, 替换旧的
		public static void Generate(GameObject root, Dictionary<string, CharacterElement> elements)
		{
			// For each skin part the child named after its category is removed first; an empty
			// bundle name leaves the slot empty.
			if (root == null || elements == null)
				return;
			foreach (CharacterElement element in elements.Values)
			{
				if (!element.isSkinElement)
					continue;
				RemoveChildren(root.transform, element.strCategory);
				if (string.IsNullOrEmpty(element.strAssetBundleName))
					continue;
				GameObject part = NewElementModel(element);
				part.name = element.strCategory;
				Attach(part, root.transform);
			}
		}

		// 换上挂点部件(翅膀, 祥云): 挂在与部位同名的骨骼下
		public static void GenerateModel(DomeUnitCore unit, GameObject root, CharacterElement element)
		{
			if (root == null || element == null)
				return;
			// When no child has the category's name the part hangs on the root, and only clones of
			// the new and of the previous asset are removed there; under a dedicated bone every
			// child is removed.
			Transform bone = root.transform.Find(element.strCategory) ?? root.transform;
			if (bone == root.transform)
			{
				RemoveChildren(bone, element.strAssetBundleName + "(Clone)");
				RemoveChildren(bone, element.strOldAsset + "(Clone)");
			}
			else
				RemoveChildren(bone, null);
			GameObject model = null;
			if (!string.IsNullOrEmpty(element.strAssetBundleName))
			{
				model = NewElementModel(element);
				model.name = element.strAssetBundleName + "(Clone)";
				Attach(model, bone);
			}
			// For the wing category the unit is told about the new model, which is null when the
			// slot was cleared.
			if (unit != null && element.strCategory == CharacterElement.ELEMENT_CIBANG)
				unit.SetWingStatus(model);
		}

		// 按部件资源名修改角色的部件配置
		public static void ModifyCharacterElement(ref Dictionary<string, CharacterElement> elements, string model, Color rimColor, string material)
		{
			// The category comes from the model name. The second constructor argument is material
			// when one is given, otherwise model. The previous entry's bundle name is kept in
			// strOldAsset so GenerateModel can remove its clone from the root.
			if (string.IsNullOrEmpty(model))
				return;
			if (elements == null)
				elements = new Dictionary<string, CharacterElement>();

			string category = GetModelCategory(model);
			CharacterElement element = new CharacterElement(category, string.IsNullOrEmpty(material) ? model : material, model);
			element.rimColor = rimColor;
			CharacterElement old;
			if (elements.TryGetValue(category, out old))
				element.strOldAsset = old.strAssetBundleName;
			elements[category] = element;
		}

		public static void CopyCharacterElement(ref Dictionary<string, CharacterElement> dest, Dictionary<string, CharacterElement> src)
		{
			// dest is created even when src is null; entries from src are cloned and overwrite
			// matching keys, and the other keys stay.
			if (dest == null)
				dest = new Dictionary<string, CharacterElement>();
			if (src == null)
				return;
			foreach (KeyValuePair<string, CharacterElement> kv in src)
				dest[kv.Key] = CharacterElement.Clone(kv.Value);
		}

		// 场景中的角色换部件: 排入加载队列, 加载完成后由 ModifyElementsSync 换上
		public static void ChangeCharacterElement(DomeUnitCore unit, GameObject root, Dictionary<string, CharacterElement> elements, string category)
		{
			// The elements are copied, so later changes to the caller's dictionary do not reach
			// the queued change; the unit's id is captured now.
			ModifyElementsSync sync = new ModifyElementsSync();
			sync.unit = unit;
			sync.root = root;
			sync.strCategory = category;
			sync.iRealId = unit.iRealId;
			CopyCharacterElement(ref sync.elements, elements);
			AssetManager.Instance.SetActorBornAsset(sync);
		}

		private static string GetModelCategory(string model)
		{
			// Returns the first '_'-separated word found in AllSkinElement, else the first word.
			// "npc_wq_03" gives "wq" if "wq" is listed there, and "abc_1" gives "abc".
			string[] words = model.Split('_');
			foreach (string word in words)
			{
				if (System.Array.IndexOf(CharacterElement.AllSkinElement, word) >= 0)
					return word;
			}
			return words[0];
		}

		private static GameObject NewElementModel(CharacterElement element)
		{
			ElementAsset asset;
			// NotFoundAsset is recorded on the element, and an empty GameObject stands in for a
			// missing or non-GameObject part.
			element.NotFoundAsset = !elementPool.TryGetValue(element.strAssetBundleName, out asset) || !(asset.rendererObject is GameObject);
			return element.NotFoundAsset ? new GameObject() : asset.GetElementModel();
		}

		private static void Attach(GameObject part, Transform parent)
		{
			part.transform.parent = parent;
			part.transform.localPosition = Vector3.zero;
			part.transform.localRotation = Quaternion.identity;
			// Only the part's top object takes the parent's layer.
			part.layer = parent.gameObject.layer;
		}

		// name 为 null 时移除全部子节点
		private static void RemoveChildren(Transform parent, string name)
		{
			for (int i = parent.childCount - 1; i >= 0; i--)
			{
				Transform child = parent.GetChild(i);
				if (name == null || child.name == name)
				{
					// Destroy only happens at the end of the frame, so detaching first keeps the
					// dying child out of the childCount and Find calls that follow in the same
					// frame.
					child.parent = null;
					Object.Destroy(child.gameObject);
				}
			}
		}
	}
}
