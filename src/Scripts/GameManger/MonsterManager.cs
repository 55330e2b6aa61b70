/*
 * Holds monster templates and drop tables read from two binary data files, spawns monsters from
 * those templates and hands out rewards when one dies. LoadAllMonsterFromDat must run first: it
 * fills the templates and then the drop tables, and both LoadMonster and ProduceAward look
 * monsters up by template ID. Spawning copies a template's stats into a MilitaryBornSync and
 * passes it to the asset manager under a fresh instance ID. Rewards grant gold and experience and
 * choose an equipment drop by monster type, with an assigned drop ID taking precedence.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ComponentEngine;

/**
    @brief 怪物相关数据管理
**/
public class MonsterManager
{
	//精英怪物掉金币特殊性
	private const int ELITE_GOLD_QUALITY = 3; 
	
	/// <summary>
    /// 怪物基本信息
    /// </summary>
    Dictionary<int, BaseMonster> allMonster; 
	
	/// <summary>
	/// Drop tables keyed by drop ID; for bosses, a template's iDropId is looked up here.
	/// </summary>
	Dictionary<int,MonsterDrop> allMonsterDrop;

    //场景上的动态信息 slowMotion
    List<SceneMonster> sceneMonster;

    // 怪物实例ID
    int iMonsterId;

    public MonsterManager()
    {
        //基本信息
        allMonster = new Dictionary<int, BaseMonster>();
		
		allMonsterDrop = new Dictionary<int,MonsterDrop>();

        //场景上的动态信息
        sceneMonster = new List<SceneMonster>();
    }

    private static int MONSTER_ID = 60000001;

    /// <summary>
    /// 加载怪物信息
    /// </summary>
    public void LoadAllMonsterFromDat()
    {
        // Only the templates are cleared here; the drop tables are cleared by
        // LoadAllMonsterDropFromDat, which runs at the end.
        allMonster.Clear();
        
		FileIO file = new FileIO("ti_guaiwu.dat",true);
		if(file.CheckFile())
		{
			try
	        {
		        // Each record is read field by field in a fixed order, so the reads below must
		        // match the file layout exactly; one misplaced read shifts every later field.
		        int count = (int)file.GetShort();
				Debug.Log("ti_guaiwu count= "+count);
				
		        for (int i = 0; i < count; i++)
		        {
		            BaseMonster monster = new BaseMonster();
					monster.iTemplateID = file.GetInt();
		            monster.strName = file.GetString();
					// Icon, model and skin texture are stored as resource numbers and turned into
					// names through Resource.GetResourceName.
					monster.strIcon = Resource.GetResourceName(file.GetInt());
					monster.strModel = Resource.GetResourceName(file.GetInt());
					monster.Type = (EMonsterType)file.GetByte();
					monster.isHaveSlowMotion = file.GetByte() == 1;
					
					monster.iCamp = (int)file.GetByte();
					monster.iMitigationRating = file.GetInt();
					monster.fAttackInterval = file.GetInt();
					monster.iMaxHp = file.GetInt();
					monster.iMinAttack = file.GetInt();
					monster.iMaxAttack = file.GetInt();
					monster.iDefense = file.GetInt();
					monster.iMetallicityAttack = file.GetInt();
					monster.iWoodAttack = file.GetInt();
					monster.iAirresAttack = file.GetInt();
					monster.iFireAttack = file.GetInt();
					monster.iSoilAttack = file.GetInt();
					monster.iMetallicityDefense = file.GetInt();
					monster.iWoodDefense = file.GetInt();
					monster.iAirresDefense = file.GetInt();
					monster.iFireDefense = file.GetInt();
					monster.iSoilDefense = file.GetInt();
					monster.iWeakness = file.GetInt();
					monster.iDropId = file.GetInt();
					monster.iGold = file.GetInt();
					monster.iExp = file.GetInt();
					monster.strAiScript = file.GetString();
					monster.strDes = file.GetString();
					monster.fVisualScale = file.GetFloat();
					monster.SetSkill(file.GetString());
					monster.fScale = file.GetFloat();
					monster.strSkinTex = Resource.GetResourceName(file.GetInt());
					monster.iBlindVisual = file.GetInt();
					monster.iBornVisual = file.GetInt();
					monster.iBornAction = file.GetInt();
					monster.iHitVisual = file.GetInt();
					monster.iNormalDeathVisual = file.GetInt();
					monster.iCritDeathVisual = file.GetInt();
					// Four shorts give RGBA on a 0–255 scale and are divided by 255: 255 becomes
					// 1.0 and 51 becomes 0.2.
					monster.skilColor = new Color(file.GetShort()/255f,file.GetShort()/255f,file.GetShort()/255f,file.GetShort()/255f);
		            // 存储怪物模板
					if (allMonster.ContainsKey(monster.iTemplateID))
						continue;
		            // For a repeated template ID the first record is kept; the later one is still
		            // read in full, so the stream stays aligned.
		            allMonster.Add(monster.iTemplateID, monster);
		        }
				
			}
			catch (Exception ex)
			{
				// A read failure is logged, and the templates loaded so far stay available.
				Debug.Log(ex.ToString());
			}
			
			file.Close();
		}
		file.Close();
		
		// Drop tables are reloaded every time the templates are.
		LoadAllMonsterDropFromDat();
    }
	
	public int GetBossMonsterDrop(int id)
	{
		if(!allMonsterDrop.ContainsKey(id))
			return -1;
		
		// Unknown drop IDs give -1, which ProduceAward treats as no drop; otherwise the roll uses
		// the current player's Lucky value.
		return allMonsterDrop[id].GetRandomOut(PlayerManager.currPlayer.Lucky);
	}
	
	private void LoadAllMonsterDropFromDat()
    {
        allMonsterDrop.Clear();
        FileIO file = new FileIO("ti_guaiwu_diaoluo.dat",true);
		if(file.CheckFile())
		{
			try
	        {
		        int count = (int)file.GetShort();
				Debug.Log("ti_guaiwu_diaoluo count= "+count);
				
		        for (int i = 0; i < count; i++)
		        {
					MonsterDrop md = new MonsterDrop();
					md.iId = file.GetInt();
					// Each drop record is one int ID followed by three strings handed to the
					// MonsterDrop init methods.
					md.InitOutput(file.GetString());
					md.InitMainProps(file.GetString());
					md.InitAssistProps(file.GetString());
					// Dictionary.Add throws on a repeated ID, so the catch ends the load there and
					// later records are not read.
					allMonsterDrop.Add(md.iId,md);
		        }
				
			}
			catch (Exception ex)
			{
				Debug.Log(ex.ToString());
			}
			
			file.Close();
		}
		file.Close();
    }

    /// <summary>
    /// 产生怪物
    /// </summary>
    /// <param name="monster_id">模板monsterid</param>
    /// <param name="node">巡路节点</param>
    public void LoadMonster(int monster_id, NavNode node,int assign_drop = -1)
    {
        // Unknown template IDs are ignored; known ones are spawned as a first birth.
        if (allMonster.ContainsKey(monster_id))
        {
            LoadMonster(allMonster[monster_id], node,true,assign_drop);
        }
    }

    /// <summary>
    /// 加载怪物到场景里，
    /// </summary>
    bool LoadMonster(BaseMonster baseMonster, NavNode node,bool isFirstBorn,int assign_drop = -1)
    {
        // A null template spawns nothing and returns false; every other path returns true.
        if (baseMonster == null)
            return false;
		
		//生成真正的怪物ID
        iMonsterId ++;
		
        // 英雄出生信息
        MilitaryBornSync monsterBornSync = new MilitaryBornSync();
		// iMonsterId has just been raised by one, so each spawn gets the next instance ID,
		// starting from 1; assign_drop is stored as passed, -1 by default.
		monsterBornSync.iAssignDropId = assign_drop;
		monsterBornSync.bigType = EUnitType.EMonster;
        monsterBornSync.smallType = (byte)baseMonster.Type;
		monsterBornSync.strName = baseMonster.strName;
        monsterBornSync.iBaseId = baseMonster.iTemplateID;
		monsterBornSync.strIcon = baseMonster.strIcon;
        monsterBornSync.iRealId = iMonsterId;
        monsterBornSync.strModelName = baseMonster.strModel;
        monsterBornSync.bornPos = node.center_pos;
        // Facing is a Y rotation that adds the node's two angles: 90 and 45 give 135 degrees.
        monsterBornSync.bornDir = new Vector3(0, node.fAngleY + node.fUnitAngleY, 0);
        monsterBornSync.linkNode = node;
		
		monsterBornSync.iCamp = (byte)baseMonster.iCamp;
		monsterBornSync.skills = baseMonster.skills;
        monsterBornSync.strAiScript = baseMonster.strAiScript;

        // 获取其它的信息
        monsterBornSync.iBlindVisual = baseMonster.iBlindVisual;
        monsterBornSync.iBornAction = baseMonster.iBornAction;
        monsterBornSync.iBornVisual = baseMonster.iBornVisual;
        monsterBornSync.iHitVisual = baseMonster.iHitVisual;
        monsterBornSync.iNormalDeathVisual = baseMonster.iNormalDeathVisual;
        monsterBornSync.iCritDeathVisual = baseMonster.iCritDeathVisual;
        monsterBornSync.fSize = baseMonster.fScale;
        monsterBornSync.skinColor = baseMonster.skilColor;
		monsterBornSync.strSkinTex = baseMonster.strSkinTex;
        monsterBornSync.skills = baseMonster.skills;

        // 角色属性
        monsterBornSync.iMaxHp = baseMonster.iMaxHp;
        // Energy, recovery, move speed, penetration, dodge, crit and crit-hurt values are copied
        // too, although the loader above does not read them from the data file.
        monsterBornSync.iMaxEnergy = baseMonster.iMaxEnergy;
        monsterBornSync.fRecoveryHp = baseMonster.fRecoveryHp;
        monsterBornSync.fRecoveryEnergy = baseMonster.fRecoveryEnergy;
        monsterBornSync.iMaxAttack = baseMonster.iMaxAttack;
        monsterBornSync.iMinAttack = baseMonster.iMinAttack;
        monsterBornSync.iDefense = baseMonster.iDefense;
        monsterBornSync.fAttackInterval = baseMonster.fAttackInterval;
        monsterBornSync.fMoveSpeed = baseMonster.fMoveSpeed;
        monsterBornSync.iPenetrate = baseMonster.iPenetrate;
        monsterBornSync.iDodge = baseMonster.iDodge;
        monsterBornSync.iCrit = baseMonster.iCrit;
        monsterBornSync.iMitigationRating = baseMonster.iMitigationRating;
        monsterBornSync.fCritHurtRate = baseMonster.fCritHurtRate;
        //五行属性
        monsterBornSync.iMetallicityAttack = baseMonster.iMetallicityAttack;
        monsterBornSync.iFireAttack = baseMonster.iFireAttack;
        monsterBornSync.iAirresAttack = baseMonster.iAirresAttack;
        monsterBornSync.iWoodAttack = baseMonster.iWoodAttack;
        monsterBornSync.iSoilAttack = baseMonster.iSoilAttack;
        monsterBornSync.iMetallicityDefense = baseMonster.iMetallicityDefense;
        monsterBornSync.iFireDefense = baseMonster.iFireDefense;
        monsterBornSync.iAirresDefense = baseMonster.iAirresDefense;
        monsterBornSync.iWoodDefense = baseMonster.iWoodDefense;
        monsterBornSync.iSoilDefense = baseMonster.iSoilDefense;
        monsterBornSync.iWeakness = baseMonster.iWeakness;

        // The template's exp and gold are copied as the monster's drop values.
        monsterBornSync.iDropExp = baseMonster.iExp;
        monsterBornSync.iDropGold = baseMonster.iGold;

        // 创建monster触发器
        monsterBornSync.linkNode.Trigger = new MonsterTrigger(baseMonster.iTemplateID);

        // 加载技能资源	
		if(baseMonster.skills != null)
        {
			for(int i=0;i<baseMonster.skills.Length;i++)
			{
            	// Skill visuals are requested with the EFreeScene release option.
            	Control.skillManager.LoadSkillVisual(baseMonster.skills[i],AssetEngine.EAssetReleaseOpportunity.EFreeScene);
			}
        }

        // The public overload always passes true, so that path goes to SetFirstBornAsset;
        // SetActorBornAsset is reached only by calls that pass false.
        if(isFirstBorn)
        	Control.assetManager.SetFirstBornAsset(monsterBornSync);
		else
			Control.assetManager.SetActorBornAsset(monsterBornSync);
        return true;
    }
	
	/**
	 * 产生怪物奖励
	 * 
	 * @param monster_id 怪物Id
	 * @param namePos    UI面板显示的位置
	 */
	public void ProduceAward(int monsterId,int assign_drop,Vector3 namePos)
    {
        // Unknown template IDs give no reward.
        if (!allMonster.ContainsKey(monsterId))
            return;
        BaseMonster monster = allMonster[monsterId];

        if (monster != null)
        {
            bool isGetMoneyProp=false;
            int gold=0,exp = 0;
			if (monster.iGold > 0)
            {
                // Gold is ceil((base + player extra) * (1 + medicine bonus)): base 10, extra 2 and
                // bonus 0.1 give ceil(13.2) = 14. Exp follows the same formula.
                gold=Mathf.CeilToInt((monster.iGold+PlayerManager.currPlayer.ExtraGold )*(1+Control.playerManager.SpecilMedicineEffect(ESundriesType.EExtraGold)));
                PropsManager.HandleGetProps((int)ESundriesType.EGold,gold,true,S._("怪物掉落"));
               
                isGetMoneyProp = true;
            }
            if(monster.iExp > 0)
            {
                 exp = Mathf.CeilToInt((monster.iExp + PlayerManager.currPlayer.ExtraExp )*(1+Control.playerManager.SpecilMedicineEffect(ESundriesType.EExtraExp)));
                PropsManager.HandleGetProps((int)ESundriesType.EExp,exp, true,S._("怪物掉落"));
                isGetMoneyProp = true;
            }
            // One prompt shows both amounts, and a kind that was not granted shows as 0.
            if(isGetMoneyProp)
            {
            	Control.mainGUI.AppendUnitPromptMsg(PlayerManager.currPlayerUnit,new MoneyPromptMsg(gold,exp,0));
            }


            int dropOutputId = assign_drop;
			// A positive assigned drop overrides the type-based choice; otherwise the drop depends
			// on the monster type, and a type not listed keeps the non-positive value and drops
			// nothing.
			if(dropOutputId <= 0)
			{
				switch (monster.Type)
	            {
		            case EMonsterType.EBoss:
		        		dropOutputId = GetBossMonsterDrop(monster.iDropId);
		            	break;
					case EMonsterType.ENormal:
						dropOutputId = ChapterManager.currChapter.GetCurrLayerDrop();
						break;
					case EMonsterType.EElite:
						int ele_quality = 1;
						// The quality test uses the kill count before this kill is added: counts
						// 0, 6 and 9 give quality 2, while 3 and every count not divisible by 3
						// give quality 1.
						if(PlayerManager.currRecord.iKillEliteTime % ELITE_GOLD_QUALITY == 0
						   && PlayerManager.currRecord.iKillEliteTime != ELITE_GOLD_QUALITY)
							ele_quality = 2;
						
		            	dropOutputId = ChapterManager.currChapter.GetOutputEquipment((byte)ele_quality);
						PlayerManager.currRecord.iKillEliteTime ++;
		            	break;
	            }
			}
			
			// Only positive IDs produce an item, so the -1 from GetBossMonsterDrop is skipped
			// here.
			if(dropOutputId > 0)
			{
				//产生装备
				Props prop = PropsManager.CreateProps(dropOutputId,1,false);
				Control.mainGUI.AppendGainProp(namePos,prop);
                PropsManager.HandleGetProps(prop,true,S._("怪物掉落"));

			}
					
            

        }
    }

    /// <summary>
    /// 清空怪物
    /// </summary>
    public void ClearMonsterData()
    {
        // Only the scene list is cleared; templates, drop tables and the instance counter stay.
        sceneMonster.Clear();
    }
}
