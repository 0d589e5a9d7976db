/*
 * An empty MonoBehaviour; attaching it adds no behaviour.
 */
using UnityEngine;
using PlayEveryWare.EpicOnlineServices;

public class EpicStoreIntegration : MonoBehaviour
{
}
