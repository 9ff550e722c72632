/*
 * Defines a callback signature that takes a single isNewPC flag and returns nothing.
 */
namespace Migration
{
    public delegate void NewPcHandler(bool isNewPC);
}
