/*
 * Defines a two-value Get/Put enum and a byte-returning command interface.
 */
namespace ObviTix
{
    using ObviTix.Entity;
    public enum TransferType
    {
        Get = 0,
        Put=1,
    }

    public  interface chCommand
    {
        byte shcommand();
    }
}
