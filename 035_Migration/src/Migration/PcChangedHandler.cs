/*
 * Declares a void callback that receives a single isNewPC flag.
 */
namespace Migration
{
    public delegate void PcChangedHandler(bool isNewPC);
}
