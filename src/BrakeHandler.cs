/*
 * Each frame sets this object's renderer material to BrakeOn while the car controller's current
 * control is BRAKE, and to BrakeOff otherwise, doing nothing until CarController.instance exists.
 */
using UnityEngine;

public class BrakeHandler : MonoBehaviour
{
    public Material BrakeOn;
    public Material BrakeOff;

    [HideInInspector]
    public Renderer currentMaterial;

    private void Start()
    {
        currentMaterial = GetComponent<Renderer>();
    }

    private void Update()
    {
        if (CarController.instance != null)
        {
            if (CarController.instance.currentControl == OpenCVForUnitySample.Control.BRAKE)
                currentMaterial.material = BrakeOn;
            else
                currentMaterial.material = BrakeOff;
        }
    }
}
