/*
 * Collects the mission rows of one big type from a FileIO stream and turns them into Task objects.
 * Sort orders the rows by iIndex. Build() hands rows out in order through a cursor, while
 * Build(index, need) builds a chosen row without moving the cursor. Builders themselves compare by
 * bigType.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// 任务构建器
/// </summary>
public class MissionBuilder : System.IComparable
{
    public class MissionData : System.IComparable
    {
        public int iIndex;
        public TaskType Type;
        public string strInfo;
        public int iNeedCount;
        public string strFubenInfo;
        public string[] strNeedIds;	//需求目标ID
        public string[] strNeedNames;   //需求目标名称
        public int iAwardId;

        public int CompareTo(object obj)
        {
            return iIndex.CompareTo(((MissionData)obj).iIndex);
        }
    }

    /// <summary>
    /// 任务大类
    /// </summary>
    public int bigType;

    /// <summary>
    /// 子任务配表列表
    /// </summary>
    private List<MissionData> missionList = new List<MissionData>();

    /// <summary>
    /// 当前构建的任务索引
    /// </summary>
    private int iCurrIndex;

    public int CurrIndex
    {
        get { return iCurrIndex; }
        set { iCurrIndex = value; }
    }

    public MissionBuilder(int big_type)
    {
        this.bigType = big_type;
    }

    public Task Build(int build_index, int need_index = -1)
    {
        // An out-of-range index gives null. A need_index of -1 lets the Task pick its target at
        // random.
        if (build_index >= missionList.Count || build_index < 0)
            return null;

        return new Task(missionList[build_index], bigType, build_index, need_index);
    }

    /// <summary>
    /// 构建子任务
    /// </summary>
    public Task Build()
    {
        // Returns null once every row has been built; CurrIndex can move the cursor back.
        if (iCurrIndex >= missionList.Count)
            return null;

        Task task = new Task(missionList[iCurrIndex], bigType, iCurrIndex, -1);
        iCurrIndex++;
        return task;
    }

    /// <summary>
    /// 将任务列表排序
    /// </summary>
    public void Sort()
    {
        missionList.Sort();
    }

    public void AddMissionData(FileIO file)
    {
        MissionData md = new MissionData();
        // Fields are read in a fixed order that must match the file layout: index, type byte,
        // strInfo, strFubenInfo, the '|' separated ids and names, need count, award id.
        md.iIndex = file.GetInt();
        md.Type = (TaskType)file.GetByte();
        md.strInfo = file.GetString();
        md.strFubenInfo = file.GetString();
        // Ids and names are split the same way, so each position pairs an id with its name.
        md.strNeedIds = file.GetString().Split('|');
        md.strNeedNames = file.GetString().Split('|');
        md.iNeedCount = file.GetInt();
        md.iAwardId = file.GetInt();

        missionList.Add(md);
    }

    public int CompareTo(object obj)
    {
        return bigType.CompareTo(((MissionBuilder)obj).bigType);
    }
}
