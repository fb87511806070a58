/*
 * Persistent pool of scrap rigidbodies. The first instance survives scene loads and prebuilds 100
 * inactive scraps, cycling through the prefabs; later instances destroy themselves. SpawnScrap
 * reuses an inactive scrap, or builds another when none is free, then launches it with a random
 * velocity and spin.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScrapManager : MonoBehaviour
{
    public static ScrapManager instance;

    List<Rigidbody2D> _scraps = new List<Rigidbody2D>();

    float _xSpread = 7f;
    float _ySpread = 4f;
    float _yBase = 3f;
    float _angularSpread = 180f;

    public Rigidbody2D[] scrapPrefabs;

    int currentPrefabIndex = 0;

    private void Awake()
    {
        if (instance)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            // Detached to the scene root because DontDestroyOnLoad applies to root objects.
            transform.parent = null;
            DontDestroyOnLoad(gameObject);

            for (int i = 0; i < 100; i++)
            {
                CreateScrap();
            }
        }
    }

    private void OnDestroy()
    {
        // Only the registered instance clears the static, so a destroyed duplicate does not unset
        // it.
        if (instance == this)
        {
            instance = null;
        }
    }

    Rigidbody2D CreateScrap()
    {
        Rigidbody2D prefab = scrapPrefabs[currentPrefabIndex];

        // Round-robin through the prefabs: with three prefabs the order is 0, 1, 2, 0 and so on;
        // the array must not be empty.
        currentPrefabIndex = (currentPrefabIndex + 1) % scrapPrefabs.Length;

        Rigidbody2D rigidbody2D = Instantiate(prefab, Vector3.zero, Quaternion.identity, transform);
        rigidbody2D.gameObject.SetActive(false);
        _scraps.Add(rigidbody2D);
        return rigidbody2D;
    }

    Rigidbody2D TryGetScrap()
    {
        // Linear scan for any scrap not active in the hierarchy; the pool grows by one when all
        // are in use.
        Rigidbody2D rigidbody2D = (from s in _scraps where !s.gameObject.activeInHierarchy select s).FirstOrDefault();

        if (!rigidbody2D)
        {
            rigidbody2D = CreateScrap();
        }

        return rigidbody2D;
    }

    public void SpawnScrap(Vector3 position, bool flipGrav)
    {
        SpawnScrap(position, flipGrav, 1);
    }

    public void SpawnScrap(Vector3 position, bool flipGrav, int value)
    {
        Rigidbody2D rigidbody2D = TryGetScrap();
        rigidbody2D.transform.position = position;
        rigidbody2D.gameObject.SetActive(true);

        if (!rigidbody2D)
        {
            Debug.LogError("ScrapManager could not create scrap!");
            return;
        }

        // Launch velocity has x in [-7, 7] and y in [3, 7].
        float x = Random.Range(-_xSpread, _xSpread);
        float y = Random.Range(_yBase, _yBase + _ySpread);

        // Inside a gravity zone the gravity is reversed, and the vertical launch is reversed with it.
        if (flipGrav)
        {
            // E.g. a y of 5 becomes -5, paired with gravity scale -1.
            y = -y;
            rigidbody2D.gravityScale = -1f;
        }
        else
        {
            rigidbody2D.gravityScale = 1f;
        }

        Scrap scrap = rigidbody2D.GetComponentInChildren<Scrap>();
        // value is stored on the Scrap component found on or under the body.
        scrap.amount = value;

        rigidbody2D.velocity = new Vector2(x, y);
        rigidbody2D.angularVelocity = Random.Range(-_angularSpread, _angularSpread);
    }
}
