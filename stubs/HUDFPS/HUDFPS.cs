// Stand-in for the HUDFPS frame-rate display script: plain, it shows nothing.
using UnityEngine;

public class HUDFPS : MonoBehaviour
{
}
