/*
 * Holds a player key and password hash as component fields.
 */
using UnityEngine;

public class DeepLinkCredentials : MonoBehaviour
{
    public string playerKey;
    public string passwordHash;
}
