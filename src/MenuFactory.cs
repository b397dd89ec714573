/*
 * Queues menu prefab loads so only one asynchronous Resources load runs at a time, each ending
 * with the caller's callback receiving the instantiated, activated menu and its index. SpawnMenu
 * appends a request and starts loading only when the queue was empty. The coroutine, run on
 * MenuManager's instance, loads "Menus/" plus the name, then dequeues and starts the next request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public delegate void OnMenuSpawned(Menu menu, int callbackIndex);

public class MenuFactory
{
    #region Structures
    protected struct MenuSpawnRequest
    {
        public string menuName;
        public OnMenuSpawned callback;
        public int callbackIndex;
    }
    #endregion

    #region Member Variables
    protected List<MenuSpawnRequest> menuSpawnQueue = new List<MenuSpawnRequest>();
    #endregion

    #region Public Methods
    public void SpawnMenu(string menuName, OnMenuSpawned callback, int callbackIndex = 0)
    {
        MenuSpawnRequest request = new MenuSpawnRequest();
        request.menuName = menuName;
        request.callback = callback;
        request.callbackIndex = callbackIndex;
        menuSpawnQueue.Add(request);

        // The head request stays queued while it loads, so a count of 1 means nothing is in
        // flight.
        if (menuSpawnQueue.Count == 1)
        {
            SpawnNextMenu();
        }
    }

    public void DespawnMenu(Menu menu)
    {
        GameObject.Destroy(menu.gameObject);
    }
    #endregion

    #region Protected Methods
    protected void SpawnNextMenu()
    {
        MenuSpawnRequest request = menuSpawnQueue[0];
        MenuManager.Instance.StartCoroutine(AsyncSpawnMenu("Menus/" + request.menuName, request.callback, request.callbackIndex));
    }
    #endregion

    #region Coroutines
    protected IEnumerator AsyncSpawnMenu(string resourcePath, OnMenuSpawned callback, int callbackIndex)
    {
        ResourceRequest request = Resources.LoadAsync(resourcePath, typeof(Menu));
        yield return request;

        Menu prefab = request.asset as Menu;
        Menu spawned = (Menu)GameObject.Instantiate(prefab);
        spawned.gameObject.SetActive(true);

        callback(spawned, callbackIndex);

        // Removed only after the callback returns, so a SpawnMenu made inside the callback queues
        // behind it and is started just below.
        menuSpawnQueue.RemoveAt(0);

        if (menuSpawnQueue.Count > 0)
        {
            SpawnNextMenu();
        }
    }
    #endregion
}
