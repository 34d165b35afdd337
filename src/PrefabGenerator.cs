/*
 * Spawns a randomly chosen reply prefab at the spawn point whenever E is pressed. Unlike the copy
 * in NotesController, the spawned object is neither faded nor destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabGenerator : MonoBehaviour
{
    public List<GameObject> ReplyPrefabs; // 包含可生成的预制体的列表
    public Transform spawnPoint; // 指定生成预制体的位置

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.E))
        {
            TriggerInstantiation();
        }
    }

    public void TriggerInstantiation()
    {
        if (ReplyPrefabs.Count > 0 && spawnPoint != null)
        {
            // 随机选择一个预制体
            int randomIndex = UnityEngine.Random.Range(0, ReplyPrefabs.Count);
            // The integer Random.Range excludes its upper bound, so any list index can be picked.
            GameObject prefab = ReplyPrefabs[randomIndex];

            // 生成随机预制体到指定位置
            GameObject obj = Instantiate(prefab, spawnPoint.position, Quaternion.identity);
        }
        else
        {
            Debug.LogWarning("");
        }
    }
}
