/*
 * Turns Unity's internetReachability into a static yes/no network check.
 */
using UnityEngine;

public class ConnectionUtils : MonoBehaviour {

    public static bool isNetworkAvailable() {
        // Returns true whenever reachability is anything other than NotReachable, whatever the
        // connection type.
        if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork 
            || Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork
            || Application.internetReachability != NetworkReachability.NotReachable) {
            return true;
        }
        else {
            return false;
        }
    }
}
