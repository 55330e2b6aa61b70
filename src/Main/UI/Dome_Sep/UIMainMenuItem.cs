/*
 * A MonoBehaviour whose Start and Update are empty, so attaching it adds no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using ComponentEngine;

public class UIMainMenuItem : MonoBehaviour
{
    
    void Start()
    {

    }


    void Update()
    {

    }

}
