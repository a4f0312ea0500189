/*
 * Makes a light pulse at random times. After a random wait between minWaitTime and maxWaitTime,
 * the intensity rises at pulseInSpeed per second to maxIntensity, falls at pulseOutSpeed per
 * second to minIntensity, and then the cycle repeats.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Pulse : MonoBehaviour
{
    [SerializeField] float minWaitTime = 1;
    [SerializeField] float maxWaitTime = 10;
    [SerializeField] float minIntensity = 1;
    [SerializeField] float maxIntensity = 3;

    [SerializeField] float pulseInSpeed = 1;
    [SerializeField] float pulseOutSpeed = .5f;

    [SerializeField] Light light;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(LightPulse());
    }

    IEnumerator LightPulse()
    {
        yield return new WaitForSeconds(Random.Range(minWaitTime, maxWaitTime));

        // The last step can overshoot maxIntensity, or minIntensity on the way down, by up to one
        // frame's change.
        while(light.intensity < maxIntensity)
        {
            light.intensity += pulseInSpeed * Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        while(light.intensity > minIntensity)
        {
            light.intensity -= pulseOutSpeed * Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // Starts a new copy of this coroutine as the current one ends, so the pulse repeats
        // indefinitely.
        StartCoroutine(LightPulse());
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
