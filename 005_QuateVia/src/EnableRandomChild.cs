/*
 * Activates one randomly chosen child and shifts it by a random offset. The integer Random.Range
 * excludes childCount, so any child can be picked, but the object must have at least one child.
 */
using UnityEngine;

public class EnableRandomChild : MonoBehaviour
{
    #region MonoBehaviour
    void Start()
    {
        int index = Random.Range(0, transform.childCount);
        Transform child = transform.GetChild(index);

        Vector3 pos = Vector3.zero;
        pos.x = Random.value * 15; // To keep every animal on the same side of the entrance. Otherwise a few of them would still walk into the objects behind the random animal
        // The z shift lies between -10 and 10, while the x shift stays between 0 and 15.
        pos.z = (Random.value - .5f) * 20;
        child.transform.position += pos;

        child.gameObject.SetActive(true);
    }
    #endregion
}
