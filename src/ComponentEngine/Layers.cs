/*
 * Keeps the game's Unity layer indices in one place, builds a bitmask of the layers treated as
 * dynamic, and offers a helper that assigns one layer to a whole object hierarchy. The shift code
 * inverts LAYER_MASK_DYNAMIC in its raycasts, so those rays only hit objects on layers outside
 * this set.
 */
using UnityEngine;

namespace ComponentEngine
{
    /// <summary>
    /// Unity引擎中设置的Layer，静态类
    /// </summary>
    public static class Layers //这是为了统一管理游戏中的Unity中的Layer，最大不超过32个
    {
        public const int LAYER_PLAYER = 8;                                   //玩家
        public const int LAYER_MONSTER = 10;                                 //怪物
        public const int LAYER_NPC = 11;                                     //NPC
        public const int LAYER_MECHANISM = 12;                               //机关（可攻击的）
        public const int LAYER_DROP = 13;                                    //掉落物
        public const int LAYER_COLLECTION = 14;                              //采集物
        public const int LAYER_DISCHECKER = 15;                              //视野检测区域
        public const int LAYER_DAEMON = 16;                                  //护法
        public const int LAYER_TOWER = 17;                                   //箭塔
        public const int LAYER_FACILITY = 18;                                //可破坏设施(造成碰撞，可被破坏)
        public const int LAYER_EVENT = 20;                                   //剧情事件
        public const int LAYER_IGNORE_COLLISION = 25;                        //阻挡玩家，NPC不能移动的物体
        public const int LAYER_MODELUI = 19;                                 //模型UI
        /// <summary>
        /// Unlike the others this is a static field, not a constant. LAYER_MASK_DYNAMIC reads it
        /// once when the type initializes, so assigning it later leaves the mask unchanged.
        /// </summary>
        public static int LAYER_NB_MONSTER = 9;
        /// <summary>
        /// Each term sets one bit; for example, LAYER_PLAYER 8 adds 1 &lt;&lt; 8 = 256. Adding
        /// works like OR only because every listed index is distinct, and LAYER_MODELUI 19 is left
        /// out.
        /// </summary>
        public static int LAYER_MASK_DYNAMIC = (1 << LAYER_PLAYER) + (1 << LAYER_MONSTER) + (1 << LAYER_NPC) + (1 << LAYER_MECHANISM) + (1 << LAYER_DROP) + (1 << LAYER_COLLECTION) + (1 << LAYER_DISCHECKER) + (1 << LAYER_DAEMON) + (1 << LAYER_TOWER) + (1 << LAYER_FACILITY) + (1 << LAYER_EVENT) + (1 << LAYER_IGNORE_COLLISION) + (1 << LAYER_NB_MONSTER);

        public static void SetLayer(GameObject trans, int layer)
        {
            // Unity's == also reports a destroyed object as null, so both cases return without
            // changes.
            if (trans == null) return;
            // The result includes the root's own Transform, so the root is relabeled too, and
            // inactive children are skipped because includeInactive is not passed.
            Transform[] child = trans.GetComponentsInChildren<Transform>();

            for (int i = 0; i < child.Length; i++)
            {
                child[i].gameObject.layer = layer;
            }
        }
    }
}
