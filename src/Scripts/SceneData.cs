/*
 * Holds configuration records for scenes, layouts, dungeons, traps, chests and layer state, most
 * of them parsed from strings delimited by '|', ',', '#' and '@'. ModulePos reads a layout's
 * position lists from FileIO in a fixed order. Dungeon.CalculateUsablePos resolves the box and
 * travel strings into NavNodes through SceneLayout, and BuildUnits then consumes those nodes to
 * place chests, ceramics and one travel point via ChapterManager, so the two must be called in
 * that order. SceneData looks up condition objects in the shared static Conditions table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AssetEngine;
using ComponentEngine;

// 场景信息定义
public class SceneData
{
    public int  iSceneID;
    public ESceneType   iBigType;   //大地图,城镇,副本...
    public byte         iSmallType; //大地图1~3 ,城镇(城镇,主城,野外,洞穴) ,副本(剧情,日常)
    public int  iChapter;
    public string   strName;        //名称
    public string   strTag;
    public string   strResource;    //资源
    public string   strIcon;
    public string   strBgMusic;     //背景音乐名
    public string   strSpMusic;     //切换场景时播放的音效
    public byte     musicMode;      //播放模式,0:顺序播放,1:随机
    public float    fMusicInterval; //播放的间隔时间

    //场景初始视角大小
    public float    fCameraAngle;   //仰视角度
    public float    fCameraDist;    //摄像机与人物背后的距离
    public float    fCameraHeight;  //摄像机高度

    //Boss场景初始视角大小
    public float    fBossCameraAngle;   //仰视角度
    public float    fBossCameraDist;    //摄像机与人物背后的距离
    public float    fBossCameraHeight;  //摄像机高度

    //相机摄像效果(如HDR)
    public float fCameraThreshhold = 0.3f;
    public float fCameraIntensity = 0.41f;
    public float fCameraBlurSize = 2;

    public bool IsShowWarnEffect = true;

    public int iJingtouTexie;
    public int iStartPartition;
    public int iEndPartition;
    public Vector3  bornPos;
    public Vector3  bornDir;
    public string   strDes;

    public int  iNeedTili;

    public int  iNeedPower;

    public List<int>    loginTips;

    public ComponentEngine.BaseCondition[] finishCondition;

    public ComponentEngine.BaseCondition faiedCondition;

    //可否切换自动AI
    public int  iApp;

    public int  iCompleteTime;

    //要求场景在此时间内不能有新的刷怪(小怪刷完再过N秒后开宝箱)
    public float    fBornMonsterDuration;

    //Boss复活时间
    public int iReliveTime;

    //复活需要消耗的元宝数
    public int iReliveConsume;

    //Boss死亡复苏时间
    public int iRegenTime;

    /// <summary>
    /// str_condition must be non-null and holds condition ids separated by '|', and Conditions must
    /// already be filled. Non-numeric or unregistered ids are skipped, so "3|x|7" with only 3
    /// registered yields a one-element finishCondition. Split always returns at least one element,
    /// so finishCondition is replaced on every call.
    /// </summary>
    public void SetCondition( string str_condition,int failed_condition )
    {
        List<BaseCondition> list = new List<BaseCondition>();

        string[] array = str_condition.Split('|');

        if( array != null && array.Length >= 1 )
        {
            foreach( string str in array )
            {
                if( str == null )
                {
                    continue;
                }

                try
                {
                    int index = int.Parse( str );

                    if( SceneData.Conditions.ContainsKey( index ) )
                    {
                        list.Add( SceneData.Conditions[index] );
                    }
                }
                catch( Exception )
                { }
            }

            finishCondition = list.ToArray();
        }

        //失败条件
        if( failed_condition > 0 && SceneData.Conditions.ContainsKey( failed_condition ) )
        {
            faiedCondition = SceneData.Conditions[failed_condition];
        }
    }

    /// <summary>
    /// Shared by all SceneData instances and read by SetCondition, so it must be populated before
    /// any scene's conditions are set.
    /// </summary>
    public static Dictionary<int,BaseCondition> Conditions;

    //HDR设置
    public void SetCameraEffect( string effect )
    {
        if( effect == null )
        {
            return;
        }

        string[] array = effect.Split( '|' );

        // Expects threshold|intensity|blur. With fewer than three parts the defaults stay, and a
        // parse failure keeps whatever values were assigned before it.
        if( array.Length > 2 )
        {
            try
            {
                fCameraThreshhold = float.Parse( array[0] );

                fCameraIntensity = float.Parse( array[1] );

                fCameraBlurSize = float.Parse( array[2] );
            }
            catch( Exception )
            { }
        }
    }
};

//场景事件
public sealed class SceneEvent
{
    public int  iEventId;
    public int  iPartition = 1;
    public EEventType eventType;
    public string strModel;
    public string strParms;
    public Vector3  bornPos;
    public Vector3  bornDir;
    public Vector3  scale;
    public string   strNextPartition;
    public string   strNextConvey;
    public float    fTriggerRadius;
};

//场景装饰物
public sealed class SceneEventAsset : IAssetEvent
{
    public SceneEvent data;

    public SceneEventAsset( SceneEvent data ) :
        base( data.strModel, data.strModel )
    {
        this.data = data;
    }

    public override bool OnAssetLoad( AssetInfo asset )
    {
        if( asset.error != null )
        {
            return false;
        }

        GameObject instance = GameObject.Instantiate( asset.assetObject ) as GameObject;

        // The spawned object takes its position, Euler rotation and scale straight from the event
        // data; scale has no default here, so whoever fills SceneEvent must set it.
        instance.transform.position = data.bornPos;

        instance.transform.localEulerAngles = data.bornDir;

        instance.transform.localScale = data.scale;

        return true;
    }
};

/// <summary>
/// 关卡布局
/// </summary>
public sealed class ModulePos
{
    public int iId;
    
    public string strRes;

    /// <summary>
    /// FileIO is read sequentially: one int, then fifteen strings in exactly this order, so adding
    /// or reordering a read shifts every later field. The file order puts gilding tables before
    /// enchanting tables, unlike the field declarations. Each list goes through StringToArray and
    /// is left null where the file holds -1 or nothing.
    /// </summary>
    public ModulePos( FileIO file )
    {
        iId = file.GetInt();

        strRes = file.GetString();

        //箱子位置
        InitBoxPos( file.GetString() );

        //符文位置
        rune_pos = StringToArray( file.GetString() );

        //固定刷新怪物
        fixedMonster_pos = StringToArray( file.GetString() );

        //远程怪物位置
        monster_pos = StringToArray( file.GetString() );

        //附近箱子的怪位置(宝箱随怪物)
        box_monster_pos = StringToArray( file.GetString() );

        //宝箱怪位置(黄金版)
        gold_monster_pos = StringToArray( file.GetString() );

        //陷阱位置
        trap_pos = StringToArray( file.GetString() );

        //出生点位置
        born_pos_list = StringToArray( file.GetString() );

        //传送点位置
        travel_pos_list = StringToArray( file.GetString() );

        //金币堆
        goldbag_pos_list = StringToArray( file.GetString() );

        //镀金台
        overgildtable_pos_list = StringToArray( file.GetString() );

        //附魔台
        enchanttable_pos_list = StringToArray( file.GetString() );

        //Npc
        npc_pos_list = StringToArray( file.GetString() );

        //触发器
        trigger_pos_list = StringToArray( file.GetString() );
    }

    /// <summary>
    /// Builds two parallel arrays of equal length: box_pos keeps the first two fields of each
    /// entry, and box_link_monster_pos keeps the third and fourth fields, or -1 when there are
    /// none. Example: "1,2,3,4|5,6,9|7" gives box_pos ["1,2","5,6","7"] and links ["3,4","9","-1"].
    /// Null, empty or -1 input leaves both arrays null.
    /// </summary>
    private void InitBoxPos( string pos_info )
    {
        if( pos_info == null || pos_info == "-1" || pos_info == string.Empty )
        {
            return;
        }

        string[] array = pos_info.Split( '|' );

        if( array == null || array.Length < 1 )
        {
            return;
        }

        List<string> temp_pos_list = new List<string>();

        List<string> temp_link_monster_list = new List<string>();

        string[] temp_array = null;

        for( int i = 0; i < array.Length; ++i )
        {
            temp_array = array[i].Split( ',' );

            if( temp_array == null )
            {
                continue;
            }

            if( temp_array.Length > 1 )
            {
                temp_pos_list.Add( string.Format( "{0},{1}" , temp_array[0] , temp_array[1] ) );

                if( temp_array.Length > 2 )
                {
                    if( temp_array.Length > 3 )
                    {
                        temp_link_monster_list.Add( string.Format( "{0},{1}" , temp_array[2] , temp_array[3] ) );
                    }
                    else
                    {
                        temp_link_monster_list.Add( temp_array[2] );
                    }
                }
                else
                {
                    temp_link_monster_list.Add( "-1" );
                }
            }
            else
            {
                temp_pos_list.Add( temp_array[0] );

                temp_link_monster_list.Add( "-1" );
            }
        }

        box_pos = temp_pos_list.ToArray();

        box_link_monster_pos = temp_link_monster_list.ToArray();
    }

    /// <summary>
    /// Returns null rather than an empty array for null, empty or -1 input, so every consumer must
    /// null-check.
    /// </summary>
    private string[] StringToArray( string info )
    {
        if( info == null || info == "-1" || info == string.Empty )
        {
            return null;
        }

        return info.Split( '|' );
    }

    public string[] box_pos;

    /// <summary>
    /// Index-aligned with box_pos; -1 marks a box with no linked monster.
    /// </summary>
    public string[] box_link_monster_pos;

    public string[] monster_pos;

    public string[] box_monster_pos;

    public string[] fixedMonster_pos;

    public string[] rune_pos;

    public string[] trap_pos;

    public string[] gold_monster_pos;

    public string[] born_pos_list;

    public string[] travel_pos_list;

    public string[] goldbag_pos_list;

    public string[] enchanttable_pos_list;

    public string[] overgildtable_pos_list;

    public string[] npc_pos_list;

    public string[] trigger_pos_list;
};

//副本配置
public class Dungeon
{
    public int iId;

    /// <summary>
    /// Read in parallel with treasureChestsNumbers, which must be at least as long.
    /// </summary>
    public int[] treasureChestsIds;

    public int[] treasureChestsNumbers;

    public int iCeramicsCount;

    public int[] iCeramicsProps;

    //可用的布局位置
    private List<SceneLayout.PickPos> pick_pos_list = new List<SceneLayout.PickPos>();

    //可用的传送点位置
    private List<NavNode> travel_pos_list = new List<NavNode>();

    /// <summary>
    /// Rebuilds the candidate positions from scratch: each box position that resolves to a NavNode
    /// becomes a PickPos. Indexing box_link_monster_pos[i] relies on InitBoxPos keeping it the same
    /// length as box_pos. Null data, a null link map or an empty link map returns early and leaves
    /// the previous lists untouched.
    /// </summary>
    public void CalculateUsablePos( ModulePos data , Dictionary<string,NavNode> link )
    {
        if( data == null || link == null || link.Count < 1 )
        {
            return;
        }

        NavNode node = null;

        pick_pos_list.Clear();

        travel_pos_list.Clear();

        if( data.box_pos != null )
        {
            for( int i = 0; i < data.box_pos.Length; ++i )
            {
                node = SceneLayout.CalculatePos( data.box_pos[i] , link );

                if( node == null )
                {
                    continue;
                }

                SceneLayout.PickPos pos = new SceneLayout.PickPos();

                pos.main_node = node;

                // Entries with no linked monster hold -1 rather than null, so they still go
                // through CalculatePos. exist_monster is set only when CalculatePos returns a
                // node.
                if( data.box_link_monster_pos[i] != null )
                {
                    node = SceneLayout.CalculatePos( data.box_link_monster_pos[i] , link );

                    if( node != null )
                    {
                        pos.exist_monster = true;

                        pos.monster_node = node;
                    }
                }

                pick_pos_list.Add( pos );
            }
        }

        //calculate travel pos
        travel_pos_list.AddRange( SceneLayout.CalculatePos( data.travel_pos_list , link ) );
    }

    /// <summary>
    /// Consumes the positions gathered by CalculateUsablePos. Each placed unit removes its
    /// position, so no two units share one, and a second call without recalculating places fewer
    /// units or none. Example: ids [10,11], numbers [2,1] and two positions place two boxes of 10
    /// and then stop, leaving nothing for 11 or for ceramics.
    /// </summary>
    public void BuildUnits()
    {
        int index = 0;

        for( int i = 0; i < treasureChestsIds.Length; ++i )
        {
            for( int j = 0; j < treasureChestsNumbers[i]; ++j )
            {
                if( pick_pos_list.Count <= 0 )
                {
                    break;
                }

                //随机选取摆放位置
                index = UnityEngine.Random.Range( 0 , pick_pos_list.Count );

                ChapterManager.LoadBox( treasureChestsIds[i] , pick_pos_list[index].main_node , false , false , -1 );

                pick_pos_list.RemoveAt( index );
            }

            // Once positions run out, the outer loop stops too, instead of scanning the remaining
            // ids.
            if( pick_pos_list.Count <= 0 )
            {
                break;
            }
        }

        // Emptying the list makes the ceramics loop exit at once, so iCeramicsProps is never
        // indexed when it is null or empty.
        if( iCeramicsCount <= 0 || iCeramicsProps == null || iCeramicsProps.Length <= 0 )
        {
            pick_pos_list.Clear();
        }

        //陶碗
        for( int i = 0; i < iCeramicsCount; ++i )
        {
            if( pick_pos_list.Count <= 0 )
            {
                break;
            }

            //随机选取摆放位置
            index = UnityEngine.Random.Range( 0 , pick_pos_list.Count );

            // Each bowl gets one prop id drawn at random from iCeramicsProps, so the same prop can
            // repeat across bowls.
            ChapterManager.BuildTrigger( pick_pos_list[index].main_node , ChapterManager.ceramics_model , new ColliectionTrigger( iCeramicsProps[UnityEngine.Random.Range( 0 , iCeramicsProps.Length )] , 1 ) , ECollectionType.ECeramics , 1.0f , false );

            //移除已用位置
            pick_pos_list.RemoveAt( index );
        }

        if( travel_pos_list.Count <= 0 )
        {
            return;
        }

        //普通传送点,随机选取摆放位置
        index = UnityEngine.Random.Range( 0 , travel_pos_list.Count );

        // Only one travel point is built per call. Clearing the list afterwards means a repeat
        // call builds none until CalculateUsablePos runs again.
        ChapterManager.BuildTrigger( travel_pos_list[index] , ChapterManager.travel_model , new TravelTrigger() , ECollectionType.ETravel , 1.0f , false );

        travel_pos_list.Clear();
    }
};

//副本Boss配置
public class DungeonBoss
{
    public int iId;

    public int iMonster;

    public int iLayoutId;

    public int[] treasureChestsIds;

    public int[] treasureChestsNumbers;

    public int iCeramicsCount;

    public int[] iCeramicsProps;
};

//符文数据结构
public class Rune
{
	public int iId;
	
	public string strModel;
	
	public string strBgIcon;
	
	public string strIcon;
	
	public EnumAttrType[] affactAttr;
	
	public int[] affactValue;
};

//Npc结构
public class Npc
{
    public int  iId;
    public string   strModel;
    public string   strName;
    public byte     menu;
};

//陷阱
public class Trap
{
    public int  iId;

    public string   strModel;

    public int  bCamp;

    public int[]    skills;

    public string   strAi;

    /// <summary>
    /// skills is reset to an empty array first, so null input yields an empty array rather than
    /// null. Entries are separated by '|' and non-numeric ones are skipped: "1|x|3" gives [1,3].
    /// </summary>
    public void SetSkill( string str_skill )
    {
        skills = new int[0];

        if( str_skill == null )
        {
            return;
        }

        List<int> list = new List<int>();

        string[] array = str_skill.Split( '|' );

        if( array == null )
        {
            return;
        }

        for( int i = 0; i < array.Length; ++i )
        {
            try
            {
                list.Add( int.Parse( array[i] ) );
            }
            catch( Exception )
            { }
        }

        skills = list.ToArray();
    }
};

//宝箱数据结构
public class TreasureChests
{
    public int  iId;

    public int iQuality;

    public string   strModel;

    public int  iStartTime;

    public EComsumeType Type;

    public int  iComsumeValue;

    public Output[] output;

    /// <summary>
    /// Each '|' entry reads minLucky,maxLucky@prop,time#prop,time. Entries that are -1, lack '@' or
    /// have fewer than two luck values are skipped, as are drop pairs with fewer than two fields.
    /// Numbers are parsed without a catch here, so a bad number throws and output keeps its
    /// previous value. Example: "0,50@101,1#102,2|-1" yields one Output with luck 0..50, props
    /// [101,102] and times [1,2].
    /// </summary>
    public void InitOutput( string info )
    {
        if( info == null || info == "-1" )
        {
            return;
        }

        string[] array = info.Split( '|' );

        if( array == null || array.Length < 1 )
        {
            return;
        }

        string[] luck_temp_array = null;

        string str_lucky = null;

        string str_drop = null;

        List<Output> temp_list = new List<Output>();

        for( int i = 0; i < array.Length; ++i )
        {
            if( array[i] == "-1" )
            {
                continue;
            }

            // The luck part and the drop part are split on '@' first, so commas in the drop list
            // never mix with the luck range.
            luck_temp_array = array[i].Split( '@' );

            if( luck_temp_array == null || luck_temp_array.Length < 2 )
            {
                continue;
            }

            str_lucky = luck_temp_array[0];

            str_drop = luck_temp_array[1];

            luck_temp_array = str_lucky.Split( ',' );

            if( luck_temp_array == null || luck_temp_array.Length < 2 )
            {
                continue;
            }

            Output outputTemp = new Output();

            outputTemp.iMinLucky = int.Parse( luck_temp_array[0] );

            outputTemp.iMaxLucky = int.Parse( luck_temp_array[1] );

            luck_temp_array = str_drop.Split( '#' );

            if( luck_temp_array == null || luck_temp_array.Length < 1 )
            {
                continue;
            }

            List<int> props_list = new List<int>();

            List<int> time_list = new List<int>();

            string[] temp_array = null;

            for( int j = 0; j < luck_temp_array.Length; ++j )
            {
                temp_array = luck_temp_array[j].Split( ',' );

                if( temp_array.Length < 2 )
                {
                    continue;
                }

                props_list.Add( int.Parse( temp_array[0] ) );

                time_list.Add( int.Parse( temp_array[1] ) );
            }

            outputTemp.props_list = props_list.ToArray();

            outputTemp.get_props_time = time_list.ToArray();

            temp_list.Add( outputTemp );
        }

        output = temp_list.ToArray();
    }

    public class Output
    {
        public int  iMinLucky;
        public int  iMaxLucky;
        /// <summary>
        /// props_list and get_props_time are index-aligned, with one entry per accepted drop pair.
        /// </summary>
        public int[] props_list;
        public int[] get_props_time;
    };
};

public sealed class ContinueLayerDetails
{
    public long refid;

    public bool isBossDeath;

    public int iHp;

    public int iReliveTime;

    public bool isDeath;

    public int iLayerIndex;

    public int iLayoutId;

    public Vector3 bornPos;

    public class SceneUnit
    {
        public Point pos;

        public ETriggerType type;

        public string parms;
    };

    public List<SceneUnit> unit_list;

    public int iDungeonId;

    public bool dungeon_active;

    public Vector3 curr_target_dir;

    /// <summary>
    /// Expects x,y,z with all three floats present; null leaves bornPos unchanged.
    /// </summary>
    public void InitBornPos( string info )
    {
        if( info == null )
        {
            return;
        }

        string[] array = info.Split( ',' );

        bornPos = new Vector3( float.Parse( array[0] )
                                , float.Parse( array[1] )
                                , float.Parse( array[2] ) );
    }

    /// <summary>
    /// Entries are x,y,type with an optional #parms, separated by '|'. Example: "3,4,2#abc" gives
    /// pos (3,4), type 2 and parms "abc". unit_list is replaced on every non-null call.
    /// </summary>
    public void InitSceneUnitList( string info )
    {
        if( info == null )
        {
            return;
        }

        string[] array = info.Split( '|' );

        unit_list = new List<SceneUnit>();

        string[] temp_array = null;

        for( int i = 0; i < array.Length; ++i )
        {
            temp_array = array[i].Split( '#' );

            SceneUnit unit = new SceneUnit();

            // Taking parms before the second split keeps any commas inside it out of the position
            // fields.
            unit.parms = temp_array.Length > 1 ? temp_array[1] : string.Empty;

            temp_array = temp_array[0].Split( ',' );

            unit.pos = new Point( int.Parse( temp_array[0] ) , int.Parse( temp_array[1] ) );

            unit.type = ( ETriggerType )int.Parse( temp_array[2] );

            unit_list.Add( unit );
        }
    }
};

/// <summary>
/// A pair of module and node position strings; the string constructor leaves both null when no
/// position is given.
/// </summary>
public struct ScenePos
{
    public string strModulePos;

    public string strNodePos;

    public ScenePos( string module, string node )
    {
        strModulePos = module;

        strNodePos = node;
    }

    /// <summary>
    /// ~ and -1 mean no position, and fewer than two comma fields also leaves both parts null.
    /// Extra fields are ignored, so "A,B,C" keeps A and B.
    /// </summary>
    public ScenePos( string info )
    {
        strModulePos = null;

        strNodePos = null;

        if( info != "~" && info != "-1" )
        {
            string[] array = info.Split( ',' );

            if( array.Length < 2 )
            {
                return;
            }

            strModulePos = array[0];

            strNodePos = array[1];
        }
    }
};

public sealed class GuideLayerDetails
{
    public int iLayerId;

    public int iLayoutId;

    public int iDungeonId;

    public int iLinkGuideId;

    public ScenePos bornPos;

    public struct GuideLayerMonster
    {
        public ScenePos pos;

        public int iMonsterId;

        public int iDropId;

        public GuideLayerMonster( string module , string node , int monster , int drop )
        {
            pos = new ScenePos( module , node );

            iMonsterId = monster;

            iDropId = drop;
        }
    };

    public List<GuideLayerMonster> monsterList;

    public struct GuideLayerCeramics
    {
        public ScenePos pos;

        public int iDropId;

        public GuideLayerCeramics( string module , string node , int drop )
        {
            pos = new ScenePos( module , node );

            iDropId = drop;
        }
    };

    public List<GuideLayerCeramics> ceramicsList;

    public struct GuideLayerBox
    {
        public ScenePos pos;

        public int iBoxId;

        public int iDropId;

        public GuideLayerBox( string module , string node , int box , int drop )
        {
            pos = new ScenePos( module , node );

            iBoxId = box;

            iDropId = drop;
        }
    };

    public List<GuideLayerBox> boxList;

    /// <summary>
    /// Entries are module,node,monster[,drop] separated by '|', with drop defaulting to -1. For -1
    /// or ~ the list stays null.
    /// </summary>
    public void InitMonsterList( string info )
    {
        if( info == "-1" || info == "~" )
        {
            return;
        }

        string[] array = info.Split( '|' );

        monsterList = new List<GuideLayerMonster>();

        string[] temp_array;

        for( int i = 0; i < array.Length; ++i )
        {
            temp_array = array[i].Split( ',' );

            monsterList.Add( new GuideLayerMonster( temp_array[0] , temp_array[1] , int.Parse( temp_array[2] ) , temp_array.Length > 3 ? int.Parse( temp_array[3] ) : -1 ) );
        }
    }

    /// <summary>
    /// Entries are module,node,drop. For -1 or ~, ceramicsList stays null.
    /// </summary>
    public void InitCeramicsList( string info )
    {
        if( info == "-1" || info == "~" )
        {
            return;
        }

        string[] array = info.Split( '|' );

        ceramicsList = new List<GuideLayerCeramics>();

        string[] temp_array;

        for( int i = 0; i < array.Length; ++i )
        {
            temp_array = array[i].Split( ',' );

            ceramicsList.Add( new GuideLayerCeramics( temp_array[0] , temp_array[1] , int.Parse( temp_array[2] ) ) );
        }
    }

    /// <summary>
    /// Entries need all four fields, module,node,box,drop. For -1 or ~, boxList stays null.
    /// </summary>
    public void InitBoxList( string info )
    {
        if( info == "-1" || info == "~" )
        {
            return;
        }

        string[] array = info.Split( '|' );

        boxList = new List<GuideLayerBox>();

        string[] temp_array;

        for( int i = 0; i < array.Length; ++i )
        {
            temp_array = array[i].Split( ',' );

            boxList.Add( new GuideLayerBox( temp_array[0] , temp_array[1] , int.Parse( temp_array[2] ) , int.Parse( temp_array[3] ) ) );
        }
    }

    public ScenePos gildTablePos;

    public ScenePos enchantTablePos;
};
