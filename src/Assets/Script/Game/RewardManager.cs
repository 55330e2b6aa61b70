/*
 * Keeps the game's task and achievement definitions, reward tables and player progress in static
 * state. LoadMissionInfo reads reward, achievement and task definitions from .dat files, then
 * restores progress from PlayerPrefs if a record exists. At runtime, tasks are drawn from per-type
 * MissionBuilders in turn, and game events are routed to matching tasks and achievements by type.
 * SaveData writes progress back as '|'-separated, comma-joined strings, either to the normal keys
 * or to TEMP keys. RecoveryMissionData reads those TEMP keys back. The readers must see the same
 * field order that the writers produce.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



public class RewardManager
{
	/// <summary>
	/// Reward id to goods list, filled by LoadRewardInfoFromData; it stays null until that runs, so
	/// GetReward must not be called before LoadMissionInfo.
	/// </summary>
	static Dictionary<int, AwardGoods[]> allRewardInfo;

	// 取得任务和奖励信息
	static public void LoadMissionInfo()
	{
		// 加载奖励信息
		LoadRewardInfoFromData();

		// 加载成就任务
		LoadAchieveMissionInfoFromDat();

		// 加载任务信息
		LoadMissionInfoFromDat();

		// Definitions are loaded first so the record parsers can match saved entries by big type
		// and by id. When progress exists but no task state was saved, three fresh tasks are built
		// instead.
		if(Control.isHadRecord)
		{
			// 加载任务记录
			if(PlayerPrefs.HasKey(RecordId.MISSION_STATE))
				LoadMissionRecord();
			else
				InitRecordTask();

			// 加载成就任务记录
			LoadAchievementMissionRecord();
		}
	}

	// 恢复初始任务状态
	static public void RecoveryMissionData()
	{
		// Reads the TEMP keys that SaveData(true) writes, in place of the normal ones.
		LoadMissionRecord(true);
		LoadAchievementMissionRecord(true);
	}
	
	// 加载奖励信息数据
	static void LoadRewardInfoFromData()
	{
		allRewardInfo = new Dictionary<int, AwardGoods[]>();
		FileIO file_io = new FileIO("ti_jiangli.dat", true);
		// A missing file leaves the dictionary empty rather than null. A read error keeps every
		// record read before it.
		if(file_io.CheckFile())
		{
			try{
				int i = 0;
				int count = file_io.GetShort();
				Debuger.Log("ti_jiangli count = "+count);

				for(i=0; i<count; ++i)
				{
					int reward_id = file_io.GetInt();					// 奖励id
					AwardGoods[] rewards = InitAward(file_io.GetString());
					// On a duplicate reward id the first record wins.
					if(!allRewardInfo.ContainsKey(reward_id))
					{
						allRewardInfo.Add(reward_id, rewards);
					}
				}
			}
			catch(Exception ex) 
			{
				Debuger.Log(ex.ToString());
			}
			file_io.Close();
		}
	}

	// 格式化奖励
	static AwardGoods[] InitAward(string award_name)
	{
		// Parses text such as "101,5|202,1" into two goods, (101,5) and (202,1). Entries that fail
		// to parse or lack a count are skipped, so an empty string yields an empty array.
		List<AwardGoods> list = new List<AwardGoods>();
		string[] split = award_name.Split('|');
		if(split != null && split.Length > 0)
		{
			for(int i = 0;i < split.Length; ++i)
			{
				string[] str = split[i].Split(',');
				if(str == null)
					continue;
				try 
				{
					AwardGoods goods = new AwardGoods();
					goods.iGoods = int.Parse(str[0]);
					goods.iCount = int.Parse(str[1]);
					list.Add(goods);
				}
				catch (Exception) { }
			}
		}
		return list.ToArray();
	}

	// 加载任务信息
	static void LoadMissionInfoFromDat()
	{
		// Each record starts with a big-type byte. The builder for that type then reads the
		// remaining fields of the record from the same stream, so the builders' reads decide where
		// the next record begins.
		missionBuilderList.Clear();
		FileIO file_io = new FileIO("ti_renwu.dat", true);
		if(file_io.CheckFile())
		{
			try{
				ushort i = 0;
				ushort count = (ushort)file_io.GetShort();
				int big_type = 0;
				bool finded = false;
				Debuger.Log("ti_renwu count = "+count);
				for(i=0; i<count; ++i)
				{
					big_type = file_io.GetByte();
					finded = false;
					for(int k=0; k<missionBuilderList.Count; ++k)
					{
						if(missionBuilderList[k].bigType == big_type)
						{
							missionBuilderList[k].AddMissionData(file_io);
							finded = true;
							break;
						}
					}
					if(finded)
						continue;

					MissionBuilder builder = new MissionBuilder(big_type);
					builder.AddMissionData(file_io);
					missionBuilderList.Add(builder);
				}
			}
			catch(Exception ex) 
			{
				Debuger.Log(ex.ToString());
			}
			file_io.Close();
		}

		// Sorting runs even when the file is missing. Builders are sorted internally first, then
		// the list itself is sorted, which sets the round-robin order BuildTask uses.
		for(int i=0; i<missionBuilderList.Count; ++i)
			missionBuilderList[i].Sort();

		missionBuilderList.Sort();
	}

	// 加载成就任务数据
	static void LoadAchieveMissionInfoFromDat()
	{
		allAchieveMission = new List<AchievementMission>();
		FileIO file_io = new FileIO("ti_chengjiu.dat", true);
		if(file_io.CheckFile())
		{
			try{
				ushort i = 0;
				ushort count = (ushort)file_io.GetShort();
				Debuger.Log("ti_chengjiu count = "+count);

				for(i=0; i<count; ++i)
				{
					// Fields are read in fixed file order, so adding or reordering a field here
					// shifts every later record.
					AchievementMission mission = new AchievementMission();
					mission.iMissionId = file_io.GetInt();
					mission.Type = (AchievementType)file_io.GetByte();
					mission.strName = file_io.GetString();
					mission.iLimitValue = file_io.GetInt();
					mission.strLimitName = file_io.GetString();
					mission.autoGetAward = file_io.GetInt() == 1;
					// 1-保存（不受初始化数据影响）、0-不保存
					mission.saveFlag = (file_io.GetByte() == 1);
					mission.Info = file_io.GetString();
					mission.InitCondition(file_io.GetString());
					mission.Init();
					allAchieveMission.Add(mission);
				}
			}
			catch(Exception ex) 
			{
				Debuger.Log(ex.ToString());
			}
			file_io.Close();
		}
	}

	// 初始化任务记录
	static public void InitRecordTask()
	{
		//init 3 task
		for(int i=0; i<3; ++i)
		{
			// Each call adds at most one task to allMission; fewer than three are added if the
			// builders run out.
			BuildTask();
		}
	}

	// 加载任务所用图标
	static public void LoadMissonIcon(bool free = false)
	{
		// With free set, icons are released, otherwise loaded; an empty list is a no-op.
		if(allMission == null || allMission.Count < 1)
			return;
		if(free)
		{
			for(int i=0; i<allMission.Count; ++i)
				allMission[i].FreeIcon();
		}
		else
		{
			for(int i=0; i<allMission.Count; ++i)
				allMission[i].LoadIcon();
		}
	}

	// 加载成就任务所用图标
	static public void LoadAchieveMissonIcon(bool free = false)
	{
		if(allAchieveMission == null || allAchieveMission.Count < 1)
			return;
		if(free)
		{
			for(int i=0; i<allAchieveMission.Count; ++i)
				allAchieveMission[i].FreeIcon();
		}
		else
		{
			for(int i=0; i<allAchieveMission.Count; ++i)
				allAchieveMission[i].LoadIcon();
		}
	}

	/// <summary>
	/// Restores the builder cursor, each builder's CurrIndex and the live task list. When the keys
	/// are absent, PlayerPrefs returns 0 and an empty string, so nothing beyond the cursor changes.
	/// </summary>
	static void LoadMissionRecord(bool recovery = false)
	{
		string[] splits = null;
		iCurrMissionBuilderIndex = PlayerPrefs.GetInt(recovery ? RecordId.TEMP_MISSION_BUILDER_INDEX : RecordId.MISSION_BUILDER_INDEX);
		string builder_record = PlayerPrefs.GetString(recovery ? RecordId.TEMP_MISSION_BUILDER_STATE : RecordId.MISSION_BUILDER_STATE);		
		int big_type = 0;
		int index = 0;
		// Builder state is "bigType,currIndex" pairs, matching SaveMissionData; a pair for an
		// unknown big type is ignored.
		if(builder_record != null && builder_record != string.Empty)
		{
			string[] builders = builder_record.Split('|');
			if(builders != null && builders.Length > 0)
			{
				foreach(string builder in builders)
				{
					splits = builder.Split(',');
					try
					{
						big_type = int.Parse(splits[0]);
						index = int.Parse(splits[1]);

						for(int j=0; j<missionBuilderList.Count; ++j)
						{
							if(missionBuilderList[j].bigType == big_type)
							{
								missionBuilderList[j].CurrIndex = index;
								break;
							}
						}
					}
					catch(UnityException)
					{
					}
				}
			}
		}

		MissionStatus status = MissionStatus.ENotCompleted;
		int sub_index = 0;
		int value = 0;
		string record = PlayerPrefs.GetString(recovery ? RecordId.TEMP_MISSION_STATE : RecordId.MISSION_STATE);
		if(record == null || record == string.Empty)
			return;
		string[] missions = record.Split('|');
		if(missions == null || missions.Length < 1)
			return;

		// allMission is cleared only when a non-empty task record exists, so an empty record keeps
		// the current tasks.
		allMission.Clear();
		foreach(string mission in missions)
		{
			splits = mission.Split(',');
			if(splits == null || splits.Length < 3)
				continue;
			try 
			{
				// The field order is big type, build index, need index, value and status, matching
				// the string SaveMissionData writes.
				big_type = int.Parse(splits[0]);
				index = int.Parse(splits[1]);
				sub_index = int.Parse(splits[2]);
				value = int.Parse(splits[3]);
				status = (MissionStatus)int.Parse(splits[4]);
				for(int i=0; i<missionBuilderList.Count; ++i)
				{
					if(missionBuilderList[i].bigType == big_type)
					{
						// The task is rebuilt from its definition by index, and only its progress
						// and state come from the record. An entry whose big type has no builder
						// is dropped.
						Task task = missionBuilderList[i].Build(index, sub_index);
						task.Value = value;
						task.State = status;
						task.ModifyDes();
						allMission.Add(task);

						break;
					}
				}
			}
			catch (Exception) { }
		}
	}

	/// <summary>
	/// The record is "id,needIndex,value[,state]" per achievement. The state field is optional, and
	/// only EHadGetReward is applied from it.
	/// </summary>
	static void LoadAchievementMissionRecord(bool recovery = false)
	{
		if(!PlayerPrefs.HasKey(recovery ? RecordId.TEMP_ACHIEVEMENT_STATE : RecordId.ACHIEVEMENT_STATE))
			return;
		string record = PlayerPrefs.GetString(recovery ? RecordId.TEMP_ACHIEVEMENT_STATE : RecordId.ACHIEVEMENT_STATE);
		if(record == null || record == string.Empty)
			return;
		string[] missions = record.Split('|');
		if(missions == null || missions.Length < 1)
			return;
		
		foreach(string mission in missions)
		{
			string[] splits = mission.Split(',');
			if(splits == null || splits.Length < 3)
				continue;
			try 
			{
				int id = int.Parse(splits[0]);
				int need_index = int.Parse(splits[1]);
				int value = int.Parse(splits[2]);
				MissionStatus state = MissionStatus.ENotCompleted;
				if(splits.Length > 3)
					state = (MissionStatus)int.Parse(splits[3]);
				for(int i=0; i<allAchieveMission.Count; ++i)
				{
					if(allAchieveMission[i].iMissionId == id)
					{
						// 初始化数据不保存
						if(recovery && !allAchieveMission[i].saveFlag)
							continue;
						allAchieveMission[i].iCurrNeedIndex = need_index;
						// An out-of-range index still sets iCurrNeedIndex but leaves the target
						// count and the current award unchanged.
						if(allAchieveMission[i].NeedParm.Length > need_index)
						{
							allAchieveMission[i].iNeedCount = allAchieveMission[i].NeedParm[need_index];
							allAchieveMission[i].GeneralCurrAwrad(allAchieveMission[i].Reward[need_index]);
						}
						allAchieveMission[i].Value = value;
						if(state == MissionStatus.EHadGetReward)
							allAchieveMission[i].State = MissionStatus.EHadGetReward;
						allAchieveMission[i].GeneralDes();

						break;
					}
				}
			}
			catch (Exception) {}
		}
	}

	/// <summary>
	/// Returns null for an unknown id, so callers must check before use.
	/// </summary>
	static public AwardGoods[] GetReward(int rewardId)
	{
		if(allRewardInfo.ContainsKey(rewardId))
		{
			return allRewardInfo[rewardId];
		}
		return null;
	}

	//任务列表需要显示的任务 3个与成就任务数量不一
	#region 任务任务
	static public List<Task> allMission = new List<Task>();
	/// <summary>
	/// 生成一个新的任务
	/// </summary>
	/// <param name="new_one">新任务，还是补充任务</param>
	static public Task BuildTask(bool new_one = false)
	{
		// -1 means a full pass found no builder able to produce a task. Later calls return null
		// until a record load resets the cursor.
		if(iCurrMissionBuilderIndex < 0)
			return null;

		int count = 0;
		Task mission = null;
		// Round-robin over the builders. With three builders and the cursor at 2, builder 2 is
		// tried first and the cursor wraps to 0, then builders 0 and 1 are tried. The loop stops
		// after one full round of null results.
		do{
			mission = missionBuilderList[iCurrMissionBuilderIndex].Build();
			++iCurrMissionBuilderIndex;
			if(iCurrMissionBuilderIndex >= missionBuilderList.Count)
				iCurrMissionBuilderIndex = 0;

			if(mission != null)
				break;

			++count;
			if(count >= missionBuilderList.Count)
			{
				iCurrMissionBuilderIndex = -1;
				break;
			}
		}while(true);

		if(mission != null)
			allMission.Add(mission);
		return mission;
	}
	//任务类型：完成，获得，等
	static public void CheckMissionCondition(TaskType type, string limit, int value = 1)
	{
		// Each task of the given type gets the event; the task itself decides whether the value
		// and limit count.
		for (int i=0; i<allMission.Count; ++i)
		{
			if(allMission[i].Type == type)
			{
				allMission[i].CheckCondition(value, limit);	//查看是否满足任务条件
			}
		}
	}

	#endregion	//end 任务任务

	#region 成就任务
	static public List<AchievementMission> allAchieveMission = new List<AchievementMission>();
	/// <summary>
	/// Unlike task events, achievement events carry a numeric limit rather than a string.
	/// </summary>
	static public void CheckAchieveMiisionCondition(AchievementType type, int value = 1, int limitValue = 0)
	{
		for(int i=0; i<allAchieveMission.Count; ++i)
		{
			if(allAchieveMission[i].Type == type)
			{
				allAchieveMission[i].CheckCondition(value, limitValue, false);
			}
		}
	}
	#endregion	//end 成就任务

	#region Build mission
	//所有任务的build（任务按类别生成）
	static List<MissionBuilder> missionBuilderList = new List<MissionBuilder>();
	static int iCurrMissionBuilderIndex = 0;
	#endregion

	/// <summary>
	/// 检查有是否有可以领取的奖励
	/// </summary>
	public static bool CheckAllAwardState()
	{
		// True when at least one task or achievement is completed and its reward is still
		// unclaimed.
		int i=0;
		i += CheckMissionAwardState() ? 1 : 0;
		i += CheckAchieveMissionAwardState() ? 1 : 0;
		return i > 0;
	}

	#region state
	/// <summary>
	/// ECompleted marks a finished task whose reward has not been taken.
	/// </summary>
	public static bool CheckMissionAwardState()
	{
		for(int i=0; i<allMission.Count; ++i)
		{
			if(allMission[i].State == MissionStatus.ECompleted)
			{
				return true;
			}
		}
		return false;
	}

	public static bool CheckAchieveMissionAwardState()
	{
		for(int i=0; i<allAchieveMission.Count; ++i)
		{
			if(allAchieveMission[i].State == MissionStatus.ECompleted)
			{
				return true;
			}
		}
		return false;
	}
	#endregion

	#region Save
	/// <summary>
	/// 保存任务信息
	/// </summary>
	/// <param name="temp">是否保存初始化信息</param>
	public static void SaveData(bool temp = false)
	{
		// temp selects the TEMP key set that RecoveryMissionData later reads.
		SaveMissionData(temp);
		SaveAchieveData(temp);
	}

	/// <summary>
	/// 保存生成的任务列表
	/// </summary>
	static void SaveMissionData(bool temp)
	{
		if(allMission == null)
			return;

		//save
		string str = string.Empty;
		for(int i=0; i<allMission.Count; ++i)
		{
			if(str != string.Empty)
				str += "|";
			// The field order must match what LoadMissionRecord parses: big type, build index,
			// need index, value and state.
			str += string.Format("{0},{1},{2},{3},{4}", allMission[i].iBigType, allMission[i].iBuildIndex, allMission[i].iNeedIndex,
			                     allMission[i].Value, (int)allMission[i].State);
		}
		PlayerPrefs.SetString(temp ? RecordId.TEMP_MISSION_STATE : RecordId.MISSION_STATE, str);

		//save mission create
		str = string.Empty;
		for(int i=0; i<missionBuilderList.Count; ++i)
		{
			if(str != string.Empty)
				str += "|";
			// Stores each builder's CurrIndex, which LoadMissionRecord restores before rebuilding
			// tasks.
			str += string.Format("{0},{1}", missionBuilderList[i].bigType, missionBuilderList[i].CurrIndex);
		}
		PlayerPrefs.SetString(temp ? RecordId.TEMP_MISSION_BUILDER_STATE : RecordId.MISSION_BUILDER_STATE, str);
		// The cursor is saved too, so a value of -1 (builders exhausted) survives a reload.
		PlayerPrefs.SetInt(temp ? RecordId.TEMP_MISSION_BUILDER_INDEX : RecordId.MISSION_BUILDER_INDEX, iCurrMissionBuilderIndex);
	}

	/// <summary>
	/// 保存成就需要的信息
	/// </summary>
	static void SaveAchieveData(bool temp)
	{
		if(allAchieveMission == null)
			return;
		string str = string.Empty;
		for(int i=0; i<allAchieveMission.Count; ++i)
		{
			if(str != string.Empty)
				str += "|";
			// Always writes the fourth state field, which the loader treats as optional.
			str += string.Format("{0},{1},{2},{3}", allAchieveMission[i].iMissionId, allAchieveMission[i].iCurrNeedIndex,
			                     allAchieveMission[i].Value, (int)allAchieveMission[i].State);
		}
		PlayerPrefs.SetString(temp ? RecordId.TEMP_ACHIEVEMENT_STATE : RecordId.ACHIEVEMENT_STATE, str);
	}
	#endregion
}
