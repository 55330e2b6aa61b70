/*
 * Random-range helpers: DistriRange draws inclusive random values, and Distriution splits a total
 * across slots that each stay between their own minimum and maximum. The static split methods seed
 * every slot with its minimum. ComputeDistriution then hands out the remainder in random chunks to
 * slots that still have room, using DistriTemp to track each slot's progress. InitDistriution
 * builds a Distriution from a config string.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using AssetEngine;
using ComponentEngine;

//数值范围
public class DistriRange
{
    public int  iId;

    public int   iMin;

    public int   iMax;

    public int   RandomValue
    {
        get
        {
            // Unity's integer Random.Range excludes its upper bound, hence iMax + 1, and each read
            // of this property returns a fresh draw.
            return UnityEngine.Random.Range( iMin , iMax + 1 );
        }
    }
}

//分配临时数据
public class DistriTemp
{
    public int   iIndex;

    public int   iCurrValue;

    public int   iMaxValue;

    public DistriTemp( int index , int curr , int max )
    {
        iIndex = index;

        iCurrValue = curr;

        iMaxValue = max;
    }
}

//动态分配
public class Distriution
{
    public int  iId;

    private int iCurrAllValue;

    public int  CurrAllValue
    {
        get
        {
            return iCurrAllValue;
        }
    }

    //总数
    public DistriRange  AllRanger;

    //单关总数
    public DistriRange  ElayerRanger;

    //计算总数
    public void CalculateAllValue()
    {
        // AllRanger is only created by InitDistriution, so that must have run first.
        iCurrAllValue = AllRanger.RandomValue;
    }

    //固定值分配
    public static int[] DistriutionFixValueToArray( int value , int count , DistriRange range )
    {
        if( range == null )
        {
            return null;
        }

        // Example: value 10, count 3 and range 2..5 start at [2,2,2], with 4 left to hand out
        // across three slots that each have room for 3.
        List<int> temp_list = new List<int>();

        List<DistriTemp> temp_layer_list = new List<DistriTemp>();

        for( int i = 0; i < count; ++i )
        {
            temp_list.Add( range.iMin );

            value -= range.iMin;

            if( range.iMax > range.iMin )
            {
                temp_layer_list.Add( new DistriTemp( i , range.iMin , range.iMax ) );
            }
        }

        return ComputeDistriution( value , temp_list , temp_layer_list );
    }

    public static int[] DistriutionFixValueToArray( int value , DistriRange[] array )
    {
        if( array == null )
        {
            return null;
        }

        List<int> temp_list = new List<int>();

        List<DistriTemp> temp_layer_list = new List<DistriTemp>();

        for( int i = 0; i < array.Length; ++i )
        {
            temp_list.Add( array[i].iMin );

            value -= array[i].iMin;

            if( array[i].iMax > array[i].iMin )
            {
                temp_layer_list.Add( new DistriTemp( i , array[i].iMin , array[i].iMax ) );
            }
        }

        return ComputeDistriution( value , temp_list , temp_layer_list );
    }

    /// <summary>
    /// The loop ends when value is used up or no slot has room. The total therefore comes out as
    /// value clamped between the sum of minima and the sum of maxima, and a value below the minima
    /// leaves every slot at its minimum.
    /// </summary>
    private static int[] ComputeDistriution( int value , List<int> list , List<DistriTemp> list_temp )
    {
        int index = 0;

        int temp = 0;

        while( value > 0 && list_temp.Count > 0 )
        {
            index = UnityEngine.Random.Range( 0 , list_temp.Count );

            // At least 1 is added, and never more than the slot's remaining room or the remaining
            // value. Continuing the example: if slot 1 draws 3 it becomes [2,5,2] and is removed
            // as full, and the last 1 then goes to a remaining slot, for example [3,5,2], total
            // 10.
            temp = UnityEngine.Random.Range( 1 , list_temp[index].iMaxValue - list_temp[index].iCurrValue + 1 );

            temp = Mathf.Clamp( temp , 0 , value );

            list_temp[index].iCurrValue += temp;

            list[list_temp[index].iIndex] = list_temp[index].iCurrValue;

            if( list_temp[index].iCurrValue >= list_temp[index].iMaxValue )
            {
                list_temp.RemoveAt( index );

                if( list_temp.Count < 1 )
                {
                    break;
                }
            }

            value -= temp;
        }

        list_temp.Clear();

        return list.ToArray();
    }

    /// <summary>
    /// Format is min,max[,id], optionally followed by |min,max for ElayerRanger. Null or -1 leaves
    /// dis untouched, while any parse or index failure is swallowed and leaves dis with only the
    /// fields set before it.
    /// </summary>
    public static void InitDistriution( ref Distriution dis , string value )
    {
        if( value == null || value == "-1" )
        {
            return;
        }

        string[] array = value.Split( '|' );

        if( array == null || array.Length < 1 )
        {
            return;
        }

        string[] temp_array = array[0].Split( ',' );

        if( temp_array == null || temp_array.Length < 1 )
        {
            return;
        }

        dis = new Distriution();

        try
        {
            dis.AllRanger = new DistriRange();

            dis.AllRanger.iMin = int.Parse( temp_array[0] );

            dis.AllRanger.iMax = int.Parse( temp_array[1] );

            if( temp_array.Length > 2 )
            {
                dis.iId = int.Parse( temp_array[2] );
            }

            //判断是否有层数
            if( array.Length < 2 )
            {
                return;
            }

            temp_array = array[1].Split( ',' );

            dis.ElayerRanger = new DistriRange();

            dis.ElayerRanger.iMin = int.Parse( temp_array[0] );

            dis.ElayerRanger.iMax = int.Parse( temp_array[1] );
        }
        catch(Exception)
        {
        }
    }
};
