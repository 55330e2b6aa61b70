/*
 * SceneWall holds an instantiated wall model and opens or closes it according to the event status.
 * SceneWallAssetEvent instantiates the model when its asset loads and passes it, with its initial
 * status and active frame, to DomeSceneCore.SetSceneBlockModel. SetModel must run before SetStatus
 * has any visible effect, because the animator and the two child transforms are cached only there.
 * Once a wall reaches EDel, later status changes are ignored.
 */
using UnityEngine;
using AssetEngine;

namespace ComponentEngine
{
	public class SceneWall 
	{
		public int iEventId;
		public int iEnableEvent;
		public int iFinishEvent;
		/// <summary>
		/// Defaults to unit scale when no scale is assigned.
		/// </summary>
		public Vector3 scale = new Vector3(1.0f, 1.0f, 1.0f);
		public string strModel;
		public Vector3 dir;
		public Vector3 bornPos;

		/// <summary>
		/// Selects how SetActive treats the two child parts.
		/// </summary>
		public bool isDouble;
        public GameObject model;
        Transform front_model;
        Transform back_model;
        Animator animator;

		private EEventStatus iStatus;

        /// <summary>
        /// The previously held model is destroyed immediately before the new one is stored. The new
        /// model is put on the scene layer, and its Animator and the children "qian" and "huo" are
        /// cached for SetActive. Either child may be missing, in which case it stays null.
        /// </summary>
        public void SetModel(GameObject mode)
        {
            if (model != null)
            {
                Object.DestroyImmediate(model);
            }
            Layers.SetLayer(mode, (int)EFormulaLayerType.ELayerScene);
            model = mode;
            animator = model.GetComponent<Animator>();
            if (model != null)
            {
                front_model = model.transform.FindChild("qian");
                back_model = model.transform.FindChild("huo");
            }
        }


		/// <summary>
		/// EDel is terminal: the first EDel stores the status and deactivates, and any later call
		/// returns at once. EActive activates, while EDel and EUnActive deactivate. Any other
		/// status is stored but changes nothing visible.
		/// </summary>
		public void SetStatus(EEventStatus status, int activeTime)
		{
			if (iStatus == EEventStatus.EDel)
				return;
			iStatus = status;
			switch (status)
			{
				case EEventStatus.EActive:
					SetActive(true);
                        break;
				case EEventStatus.EDel:
					SetActive(false);
                    break;           
				case EEventStatus.EUnActive:
					SetActive(false);
                    break;
			}
		}


        /// <summary>
        /// The animator's "Open" bool mirrors active. For a double wall both children follow
        /// active. For a single wall, activating hides "qian" and shows "huo", and deactivating
        /// hides both.
        /// </summary>
        private void SetActive(bool active)
        {
            if (animator)
            {
                animator.SetBool("Open", active);
            }
            #region color
            if (isDouble)
            {
                if (front_model != null)
                {
                    front_model.gameObject.SetActive(active);
                }
                if (back_model != null)
                {
                    back_model.gameObject.SetActive(active);
                }
            }
            else
            {
                if (active)
                {
                    if (front_model != null)
                    {
                        front_model.gameObject.SetActive(false);
                    }
                    if (back_model != null)
                    {
                        back_model.gameObject.SetActive(active);
                    }
                }
                else
                {
                    if (front_model != null)
                    {
                        front_model.gameObject.SetActive(active);
                    }
                    if (back_model != null)
                    {
                        back_model.gameObject.SetActive(active);
                    }
                }
            }
            #endregion
        }
	}

	public class SceneWallAssetEvent : IAssetEvent
    {
        public int iEventId;
		/// <summary>
		/// Initial status and active frame, forwarded unchanged to the scene core with the model.
		/// </summary>
		public EEventStatus state;
		public int iActiveFrame;

        public Vector3 scale;
        public Vector3 bornDir;
        public Vector3 bornPos;
		public bool isDouble;
		public string strModelName;


        public SceneWallAssetEvent(string file_name)
            : base(file_name, file_name)
        {
            file_type = EAssetType.EActor;
        }

        /// <summary>
        /// On a load error nothing is created and false is returned, unlike EventAssetEvent, which
        /// registers a placeholder. On success the model is placed, rotated, scaled and registered
        /// with its state and active frame.
        /// </summary>
        public override bool OnAssetLoad(AssetInfo asset)
        {
            if (asset.error != null)
            {
                return false;
            }
            GameObject mode = ((UnityEngine.GameObject)GameObject.Instantiate(asset.assetObject));
			mode.transform.position = bornPos;
			mode.transform.localEulerAngles = bornDir;
            mode.transform.localScale = scale;
            DomeSceneCore.Instance.SetSceneBlockModel(iEventId, mode,state, iActiveFrame);
            return true;
        }
    }

}
