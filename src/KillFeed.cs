/*
 * Subscribes to GameManager's kill callback one second after Start. On each kill it adds a
 * KillFeedItem row as this object's first child and destroys it three seconds later.
 */
using UnityEngine;

public class KillFeed : MonoBehaviour {

    [SerializeField]
    private GameObject _killFeedItemPrefab;

	// Use this for initialization
	void Start ()
    {
        Invoke("RegisterDelegate", 1f);
	}

    void RegisterDelegate()
    {
        GameManager.instance.onPlayerKilledCallback += OnKill;
    }

    public void OnKill(string playerName, Color playerColor, string sourceName, Color sourceColor)
    {
        GameObject _killFeedItemGO = Instantiate(_killFeedItemPrefab);
        _killFeedItemGO.transform.parent = transform;
        _killFeedItemGO.transform.localScale = Vector3.one;
        // Becoming first sibling puts the newest kill at the top of the layout.
        _killFeedItemGO.transform.SetAsFirstSibling();

        KillFeedItem _killFeedItem = _killFeedItemGO.GetComponent<KillFeedItem>();
        _killFeedItem.Setup(playerName, playerColor, sourceName, sourceColor);

        //Hide it after a few seconds
        Destroy(_killFeedItemGO, 3f);
    }

    void OnDestroy()
    {
        try
        {
            // The try/catch swallows the exception thrown when GameManager.instance is already
            // gone at teardown.
            GameManager.instance.onPlayerKilledCallback -= OnKill;
        }
        catch
        { }
    }
}
