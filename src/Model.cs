using UnityEngine;
using Unity.Barracuda;

/// <summary>
/// Holds a Barracuda model asset; it has no behaviour of its own.
/// </summary>
public class Model : MonoBehaviour
{
    public NNModel modelSource;

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
