// A plain stand-in for the Standard Assets car controller, not the asset: it reports the body's
// speed, and the brake input is set by whoever drives.
using UnityEngine;

namespace UnityStandardAssets.Vehicles.Car
{
    public class CarController : MonoBehaviour
    {
        // In mph: metres per second x 2.23693629.
        public float CurrentSpeed => GetComponent<Rigidbody>().velocity.magnitude * 2.23693629f;

        // The driver's foot brake, from 0 to 1.
        public float BrakeInput { get; set; }
    }
}
