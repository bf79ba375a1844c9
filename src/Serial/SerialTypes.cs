using CableInterface.Serial;

namespace Serial
{
    /// <summary>
    /// An interface object providing data to output. Any object providing data to output must implement this interface.
    /// </summary>
    public interface Source
    {
        /// <summary>
        /// Called once per sendDo between open and close. The array may be changed while the
        /// repetitions are built.
        /// </summary>
        bit[] getBits();
        void open();
        void close();
        void setBitFirst(bitfirst val);
    }

    /// <summary>
    /// An interface through which digital data may be read. Any object seeking to read digital data must implement this interface.
    /// </summary>
    public interface Destination
    {
        void putBits(bit[] data);
        void open();
        void close();
        void setBitFirst(bitfirst val);
    }

    /// <summary>
    /// Preprocessing reads shl as a move toward higher indexes and shr as a move toward lower ones.
    /// rnd uses a 17-cell register.
    /// </summary>
    public enum action { none, inc, dec, shr, shl, ror, rol, rnd };

    public enum bitfirst { LSB, MSB };
}
