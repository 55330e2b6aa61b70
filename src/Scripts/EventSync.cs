/*
 * EventSync holds a scene event's configuration as plain fields. EventAssetEvent is the load
 * callback that turns an actor asset into a placed scene object and hands it to DomeSceneCore
 * under the event id. Callers must set iEventId, bornPos, bornDir and scale before the load
 * completes, because OnAssetLoad reads them at that moment.
 */
using UnityEngine;
using AssetEngine;

namespace ComponentEngine
{
    public class EventSync
    {
        public int iEventId;
        public EEventStatus iState;
        public int iActiveTime;

        public Vector3 bornPos;
        public Vector3 bornDir;
        public Vector3 scale;

        public bool isBornMonster;
        public float fDuration;
        public bool isBossWarning;
        public string strModel;

        public EEventType eventType;
        public string strTriggerParms;
        public string strNextPartition;
        public string strNextConvey;
        public float fTriggerRadius;
    }

    public class EventAssetEvent : IAssetEvent
    {
        public int iEventId;

        public Vector3 scale;

        public Vector3 bornDir;
        public Vector3 bornPos;

        /// <summary>
        /// The file name is passed as both base arguments, and the asset type is fixed to actor.
        /// </summary>
        public EventAssetEvent(string file_name)
            : base(file_name, file_name)
        {
            file_type = EAssetType.EActor;
        }

        /// <summary>
        /// On a load error an empty GameObject named with the event id is placed at bornPos and
        /// registered instead, so the scene still gets an object for that id, and false is
        /// returned. This placeholder receives no rotation or scale. On success the asset is
        /// instantiated, named, positioned, rotated by bornDir as Euler angles, scaled and
        /// registered, and true is returned.
        /// </summary>
        public override bool OnAssetLoad(AssetInfo asset)
        {
            if (asset.error != null)
            {
                GameObject new_game_object = new GameObject(string.Format("SceneEvent:{0}", iEventId));
                new_game_object.transform.position = bornPos;
                DomeSceneCore.Instance.SetSceneEventModel(iEventId, new_game_object);                
                return false;
            }
            GameObject mode = ((UnityEngine.GameObject)GameObject.Instantiate(asset.assetObject));
            mode.name = string.Format("SceneEvent:{0}", iEventId);
            mode.transform.position = bornPos;
            mode.transform.localEulerAngles = bornDir;
            mode.transform.localScale = scale;
            DomeSceneCore.Instance.SetSceneEventModel(iEventId, mode);
            return true;

        }
    }
}
