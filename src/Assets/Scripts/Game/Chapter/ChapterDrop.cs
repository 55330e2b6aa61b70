/*
 * Plans the potion, equipment and enchant drops for one chapter mode across the ten normal floors.
 * Init reads its row from a FileIO. Chapter.Build then calls Build with the potions left after
 * ceramics and with the chapter's enchant drop list, and reads each floor's list through GetDrop.
 * Each Build replaces all per-floor lists.
 */
using System.Collections.Generic;
public class ChapterDrop
{
    private int iChapter;
    private int iMode;
    public long iRefId;
    private Distriution enchantDistri;
    private List<int> enchantPropList;//当前章节的附魔列表
    //装备
    private Distriution equipmentDistri;

    /// <summary>
    /// Equipment prop ids; each equipment drop picks one uniformly, with repeats allowed.
    /// </summary>
    private int[] equipment;
    //新的掉落物品
    private Distriution hpDistri;

    private Distriution energyDistri;
    private int iHpMedicine;
    private int iEnergyMedicine;

    //最终掉落结果
    private int[] hp_e_layer;

    private int[] energy_e_layer;
    private int[] enchant_e_layer;
    private int[] equipment_e_layer;

    /// <summary>
    /// One drop list per normal floor; null until Build runs.
    /// </summary>
    private List<int>[] drop_e_layer;

    /// <summary>
    /// Returns the stored list itself, not a copy, so the caller's changes persist until the next
    /// Build. Returns null for a layer outside the built range.
    /// </summary>
    public List<int> GetDrop(int layer)
    {
        if (drop_e_layer.Length > layer && layer >= 0)
        {
            return drop_e_layer[layer];
        }
        return null;
    }

    public void Build(int sur_hp, int sur_energy, DistriRange[] enchant_list)
    {
        //计算
        if (hpDistri != null)
        {
            // A range of -1 to -1 means the count follows the chapter: it is pinned to sur_hp, the
            // hp potions not placed in ceramics.
            if (hpDistri.AllRanger.iMin == -1 && hpDistri.AllRanger.iMax == -1)
            {
                hpDistri.AllRanger.iMin = hpDistri.AllRanger.iMax = sur_hp;
            }
            hpDistri.CalculateAllValue();
            hp_e_layer = Distriution.DistriutionFixValueToArray(hpDistri.CurrAllValue, Chapter.LAYER_COUNT, hpDistri.ElayerRanger);
        }
        if (energyDistri != null)
        {
            if (energyDistri.AllRanger.iMin == -1 && energyDistri.AllRanger.iMax == -1)
            {
                energyDistri.AllRanger.iMin = energyDistri.AllRanger.iMax = sur_energy;
            }
            energyDistri.CalculateAllValue();
            energy_e_layer = Distriution.DistriutionFixValueToArray(energyDistri.CurrAllValue, Chapter.LAYER_COUNT, energyDistri.ElayerRanger);
        }
        // A fresh enchant pool is built each time; CalculateDropList draws from it without
        // replacement.
        enchantPropList = new List<int>();
        enchantDistri.CalculateAllValue();
        int[] values = Distriution.DistriutionFixValueToArray(enchantDistri.CurrAllValue, enchant_list);
        Chapter.InitPropList(values, enchant_list, ref enchantPropList);
        equipmentDistri.CalculateAllValue();
        equipment_e_layer = Distriution.DistriutionFixValueToArray(equipmentDistri.CurrAllValue, Chapter.LAYER_COUNT, equipmentDistri.ElayerRanger);
        enchant_e_layer = Distriution.DistriutionFixValueToArray(enchantDistri.CurrAllValue, Chapter.LAYER_COUNT, enchantDistri.ElayerRanger);

        drop_e_layer = new List<int>[Chapter.LAYER_COUNT];
        for (int i = 0; i < drop_e_layer.Length; ++i)
        {
            drop_e_layer[i] = CalculateDropList(i);
        }
    }

    /// <summary>
    /// Builds one floor's list in the order hp potions, energy potions, equipment, enchants.
    /// Missing potion data contributes nothing, and the enchant draws need the pool to still hold
    /// enough ids.
    /// </summary>
    private List<int> CalculateDropList(int layer)
    {
        if (layer < 0 || layer >= Chapter.LAYER_COUNT)
        {
            return null;
        }
        List<int> result = new List<int>();
        for (int i = 0; hp_e_layer != null && i < hp_e_layer[layer]; ++i)
        {
            result.Add(iHpMedicine);
        }
        for (int i = 0; energy_e_layer != null && i < energy_e_layer[layer]; ++i)
        {
            result.Add(iEnergyMedicine);
        }
        for (int i = 0; i < equipment_e_layer[layer]; ++i)
        {
            result.Add(equipment[UnityEngine.Random.Range(0, equipment.Length)]);
        }
        int index = 0;
        for (int i = 0; i < enchant_e_layer[layer]; ++i)
        {
            index = UnityEngine.Random.Range(0, enchantPropList.Count);
            result.Add(enchantPropList[index]);
            enchantPropList.RemoveAt(index);
        }
        return result;
    }

    public void Init(FileIO file)
    {
        iChapter = file.GetInt();
        iMode = file.GetByte();
        // Key with the chapter in the high 32 bits and the mode in the low bits: chapter 101, mode
        // 1 gives 101*2^32+1.
        iRefId = (((long)iChapter) << 32) + iMode;
        InitMedicine(file.GetString(), ref iHpMedicine, ref hpDistri);
        InitMedicine(file.GetString(), ref iEnergyMedicine, ref energyDistri);
        Distriution.InitDistriution(ref enchantDistri, file.GetString());
        InitEquipment(file.GetString());
    }

    /// <summary>
    /// Parses "id#distribution". Without a '#' part the id is still set, an error is logged, and
    /// the distribution stays as it was.
    /// </summary>
    private void InitMedicine(string value, ref int medicine, ref Distriution range)
    {
        if (value == null)
        {
            return;
        }
        string[] temp = value.Split('#');
        if (temp == null || temp.Length < 1)
        {
            return;
        }
        try
        {
            medicine = int.Parse(temp[0]);
            Distriution.InitDistriution(ref range, temp[1]);
        }
        catch (System.Exception)
        {
            UnityEngine.Debug.LogError("Null When InitDropMedicine!!");
        }
    }

    /// <summary>
    /// Parses "id,id,...#distribution". Ids that fail to parse are dropped, and a missing '#' part
    /// logs an error and leaves equipmentDistri unchanged.
    /// </summary>
    private void InitEquipment(string value)
    {
        if (value == null)
        {
            return;
        }
        string[] temp = value.Split('#');
        if (temp == null || temp.Length < 1)
        {
            return;
        }
        string[] values = temp[0].Split(',');
        if (values != null && values.Length > 0)
        {
            List<int> equipment_list = new List<int>();
            for (int i = 0; i < values.Length; ++i)
            {
                try
                {
                    equipment_list.Add(int.Parse(values[i]));
                }
                catch (System.Exception)
                {
                }
            }
            equipment = equipment_list.ToArray();
        }
        try
        {
            Distriution.InitDistriution(ref equipmentDistri, temp[1]);
        }
        catch (System.Exception)
        {
            UnityEngine.Debug.LogError("Null When InitDropEquipment!!");
        }
    }
}
