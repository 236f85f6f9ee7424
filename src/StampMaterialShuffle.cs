/*
 * Gives a stamp image its own material copy and every quarter second sets the copy's _Row to a
 * random row other than the last. Plain stamps pick rows 0–4 and epic stamps 5–7, since the
 * integer Random.Range excludes its upper bound; the copy is destroyed with the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class StampMaterialShuffle : MonoBehaviour
{

    [SerializeField]
    private Image stampImage;
    [SerializeField]
    private bool epicStamp;


    int lastRnd;
    int startRnd;
    float nextUpdate = 0.25f;
    float updateInterval = .25f;
    int endRnd = 5;

    // Use this for initialization
    void Start()
    {
        // A copy keeps _Row changes from reaching other images that share the material.
        stampImage.material = new Material(stampImage.material);

        if (epicStamp)
        {
            startRnd = 5;
            endRnd = 8;
        }
    }

    void OnDestroy()
    {
        Destroy(stampImage.material);
    }

    private void OnEnable()
    {
        // After each enable, the first row change waits half a second.
        nextUpdate = Time.time + 0.5f;
    }

    // Update is called once per frame
    void Update()
    {
        if (Time.time >= nextUpdate)
        {
            int newRnd = Random.Range(startRnd, endRnd);

            // Redraws until the row differs from the last one; both ranges hold more than one
            // value, so this ends.
            while (newRnd == lastRnd)
            {
                newRnd = Random.Range(startRnd, endRnd);
            }

            lastRnd = newRnd;
            // Adding to the schedule rather than Time.time keeps a steady cadence; after a long
            // pause it catches up one step per frame.
            nextUpdate += updateInterval;
            stampImage.material.SetInt("_Row", newRnd);

        }
    }
}
