/*
 * Parses chapter box ranges from a delimited string and, in Build, turns them into per-layer lists
 * of box ids. The constructor fills box_range. Build draws a random total for each range, asks
 * Distriution to spread that total over the layer ranges ChapterManager returns for refid, and
 * expands the counts into box_e_layer, which GetBox reads by layer index.
 */
using System;
using System.Collections.Generic;
using ComponentEngine;
using UnityEngine;

public class ChapterBox
{
    public List<DistriRange> box_range;
    public ChapterBox( string file )
    {
        box_range = new List<DistriRange>();

        if( file == null || file == "-1" || file == string.Empty )
        {
            return;
        }

        // Entries look like id,min,max and are separated by '|'. An entry with fewer than three
        // fields, or with a field that fails int.Parse, is dropped without error.
        string[] array = file.Split( '|' );

        if( array == null || array.Length < 1 )
        {
            return;
        }

        string[] temp_array;

        for( int i = 0; i < array.Length; ++i )
        {
            temp_array = array[i].Split( ',' );

            if( temp_array == null || temp_array.Length < 3 )
            {
                continue;
            }

            try
            {
                DistriRange temp_range = new DistriRange();

                temp_range.iId = int.Parse( temp_array[0] );

                temp_range.iMin = int.Parse( temp_array[1] );

                temp_range.iMax = int.Parse( temp_array[2] );

                box_range.Add( temp_range );
            }
            catch(Exception)
            {
            }
        }
    }

    private List<int>[] box_e_layer;

    /// <summary>
    /// box_e_layer is only allocated in Build, so Build must run before this. A negative layer or
    /// one past the end returns null.
    /// </summary>
    public List<int> GetBox(int layer)
    {
        if( box_e_layer.Length > layer && layer >= 0 )
        {
            return box_e_layer[layer];
        }

        return null;
    }

    public void Build( long refid )
    {
        box_e_layer = new List<int>[Chapter.LAYER_COUNT];

        for( int i = 0; i < Chapter.LAYER_COUNT; ++i )
        {
            box_e_layer[i] = new List<int>();
        }

        if( box_range == null || box_range.Count < 1 )
        {
            return;
        }

        Dictionary<int,DistriRange[]>   array = ChapterManager.GetLayerBoxDis( refid );

        if( array == null || array.Count < 1 )
        {
            return;
        }

        //随机箱子总数
        int   all_count = 0;

        List<int[]> layer_count_list = new List<int[]>();

        List<int> temp_list = new List<int>();

        // temp_list and layer_count_list are appended together, so index i in both refers to the
        // same box id.
        for( int i = 0; i < box_range.Count; ++i )
        {
            if( !array.ContainsKey( box_range[i].iId ) )
            {
                continue;
            }

            all_count = box_range[i].RandomValue;

            temp_list.Add( box_range[i].iId );

            layer_count_list.Add( Distriution.DistriutionFixValueToArray( all_count , array[box_range[i].iId] ) );
        }

        //箱子列表为空
        if( temp_list.Count <= 0 )
        {
            return;
        }

        // Example: id 5 drawn as 3, with layer ranges 0..2 and 1..1, gives counts [2,1], so layer
        // 0 gets 5,5 and layer 1 gets 5. Counts for layers past LAYER_COUNT are ignored.
        for( int i = 0; i < layer_count_list.Count; ++i )
        {
            for( int j = 0; j < layer_count_list[i].Length; ++j )
            {
                if( j >= box_e_layer.Length )
                {
                    continue;
                }

                for( int k = 0; k < layer_count_list[i][j]; ++k )
                {
                    box_e_layer[j].Add( temp_list[i] );
                }
            }
        }
    }
}

public class ChapterEquipment
{
    public   int   iPropId;

    public   byte  bQuality;

    public   int   iMinLayer;

    public   int   iCurrOutput;

    public   int   iMinOutput;

    public   int   iMaxOutput;
}
