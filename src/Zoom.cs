using UnityEngine;

public class Zoom : MonoBehaviour
{
    public GameObject[] cars;
    private GameObject car;
    private Vector3 maxScale;
    private Vector3 minScale;
    public GameObject[] gameobjectsToHide;

    private void Start()
    {
        maxScale = new Vector3(250f, 250f, 250f);
        minScale = new Vector3(250f, 250f, 250f);
    }

    public void OnZoomIn()
    {
        // Only the first three entries of cars are scanned; if several are active, the last active
        // one wins.
        for (int i = 0; i < 3; i++)
        {
            if (cars[i].activeInHierarchy)
                car = cars[i];
        }

        // Zooming in adds 50 per step and stops once the next step would pass 355, so from 250 the
        // reachable scales are 300 and 350. Each step starts from the last step's target, so a tap
        // while the car is still scaling keeps it on the 50 grid.
        if (maxScale.x + 50f <= 355f)
        {
            maxScale = minScale = maxScale + new Vector3(50f, 50f, 50f);
            StartCoroutine(ScaleObject(car.transform.localScale, maxScale, 0.1f));
        }
    }

    public void OnZoomOut()
    {
        for (int i = 0; i < 3; i++)
        {
            if (cars[i].activeInHierarchy)
                car = cars[i];
        }

        // Zooming out stops once the next step would fall below 245, so from 350 the scale can go
        // back to 300 and then 250.
        if (minScale.x - 50f >= 245f)
        {
            minScale = maxScale = minScale - new Vector3(50f, 50f, 50f);
            StartCoroutine(ScaleObject(car.transform.localScale, minScale, 0.1f));
        }
    }

    private void Update()
    {
        if (car != null)
        {
            // Overlays hide whenever the car is off its base scale of 250.
            if (car.transform.localScale.x != 250f)
            {
                foreach (GameObject go in gameobjectsToHide)
                {
                    go.SetActive(false);
                }
            }
            // This runs after the hide check, so a scale between 250 and 251 still shows the
            // overlays, which allows for a lerp that lands just off 250.
            if (car.transform.localScale.x <= 251f)
            {
                foreach (GameObject go in gameobjectsToHide)
                {
                    go.SetActive(true);
                }
            }
        }
    }

    System.Collections.IEnumerator ScaleObject(Vector3 source, Vector3 target, float overTime)
    {
        float startTime = Time.time;
        while (Time.time < startTime + overTime)
        {
            // This lerps from the current scale rather than from source, so each frame starts
            // closer to the target and the step eases out.
            car.transform.localScale = Vector3.Lerp(car.transform.localScale, target, (Time.time - startTime) / overTime);
            yield return null;
        }
        // The final snap makes the scale exactly target.
        car.transform.localScale = target;
    }
}
