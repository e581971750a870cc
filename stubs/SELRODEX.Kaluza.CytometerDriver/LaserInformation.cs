// Stand-in for the instrument driver SELRODEX.Kaluza.CytometerDriver: the cytometer is a device
// and is not rebuilt. It holds only the driver types that the program calls.
namespace SELRODEX.Kaluza.CytometerDriver
{
    /// <summary>
    /// One laser of the cytometer.
    /// </summary>
    public sealed class LaserInformation
    {
        public int Wavelength { get; set; }
    }
}
