/*
 * Defines a callback type that takes no arguments and returns nothing.
 */
namespace Migration
{
    public delegate void VoidHandler();

}
