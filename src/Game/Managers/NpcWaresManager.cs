/*
 * Loads shop goods into a map keyed by a combined chapter id and generates a random selection per
 * call, each row rolled independently against its per-thousand rate.
 */
using System;
using System.Collections.Generic;

// NPC商店的商品(ti_npc_shangcheng): 每个章节的神秘商店与装备商店,按几率生成商品
public class NpcWaresManager
{
	private class NpcWares
	{
		public bool isEquipStore;		// 0 神秘商店, 1 装备商店
		public BsWares bs = new BsWares();
		public EComsumeType comsumeType;
		public int iRate;				// 出现几率(千分比)
	}

	private static Dictionary<long, List<NpcWares>> allWares = new Dictionary<long, List<NpcWares>>();	// 章节refid -> 商品

	public static void LoadAllStoreDataFromDat()
	{
		allWares.Clear();
		FileIO file = new FileIO("ti_npc_shangcheng.dat", true);
		if(file.CheckFile())
		{
			try
			{
				int num = file.GetShort();
				Debuger.Log("ti_npc_shangcheng = " + num);
				for(int i = 0; i < num; ++i)
				{
					// The int fills the high 32 bits and the byte the low bits, e.g. 5 and 2 give
					// 21474836482.
					long refid = ((long)file.GetInt() << 32) + file.GetByte();
					NpcWares wares = new NpcWares();
					// Any value other than 1 means the mystery shop.
					wares.isEquipStore = file.GetByte() == 1;
					wares.bs.iTempleteId = file.GetInt();
					wares.comsumeType = (EComsumeType)file.GetByte();
					wares.bs.iPrice = file.GetInt();
					wares.bs.iMaxCount = file.GetInt();
					wares.iRate = file.GetInt();
					if(!allWares.ContainsKey(refid))
						allWares.Add(refid, new List<NpcWares>());
					allWares[refid].Add(wares);
				}
			}
			catch(Exception e)
			{
				// A parse failure stops the loop but keeps rows already added.
				Debuger.LogError(e.ToString());
			}
			file.Close();
		}
	}

	public static List<Wares> GeneralWaresList(long chapterRefid, bool equip_store)
	{
		List<Wares> list = new List<Wares>();
		List<NpcWares> wares;
		if(allWares.TryGetValue(chapterRefid, out wares))
		{
			foreach(NpcWares item in wares)
			{
				// Random.Range with int bounds yields 0 to 999, so rate 250 appears about a
				// quarter of the time, 1000 or more always, 0 never.
				if(item.isEquipStore == equip_store && UnityEngine.Random.Range(0, 1000) < item.iRate)
					list.Add(new Wares(item.bs, item.comsumeType));
			}
		}
		return list;
	}
}
