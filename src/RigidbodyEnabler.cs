/*
 * Switches on 2D rigidbodies and sets their body type on this object and, optionally, its
 * children. It also adds a random value from each configured range to gravity scale, drag and
 * angular velocity, so repeated calls accumulate.
 */
using System.Collections.Generic;
using DV.SpriteToolkit;
using UnityEngine;

public class RigidbodyEnabler : MonoBehaviour
{
    [MinMaxSlider(-10f, 10f, 2)]
    public MinMax gravityChange = new MinMax(0f, 0f);

    [MinMaxSlider(-10f, 10f, 2)]
    public MinMax linarDragChange = new MinMax(0f, 0f);

    [MinMaxSlider(-100f, 100f, 1)]
    public MinMax angularVelocityChange = new MinMax(0f, 0f);

    public RigidbodyType2D typeChange;
    
    /// <summary>
    /// Shared by all instances and cleared before each fill, so the child query reuses one list.
    /// </summary>
    private static List<Rigidbody2D> buffer = new List<Rigidbody2D>();

    public void EnableRigidbody(bool enableChilds = false)
    {
        setRigidbodyValues(GetComponent<Rigidbody2D>());

        if (!enableChilds)
        {
            return;
        }
        
        buffer.Clear();
        // The search includes inactive children and this object's own body, which therefore gets
        // its offsets added a second time.
        GetComponentsInChildren<Rigidbody2D>(true, buffer);
        for (int i = 0; i < buffer.Count; i++)
        {
            setRigidbodyValues(buffer[i]);
        }
    }

    private void setRigidbodyValues(Rigidbody2D body)
    {
        if (body != null)
        {
            body.simulated = true;
            body.bodyType = typeChange;
            body.gravityScale += gravityChange.RandomValue;
            body.drag += linarDragChange.RandomValue;
            body.angularVelocity += angularVelocityChange.RandomValue;
        }
    }
}
