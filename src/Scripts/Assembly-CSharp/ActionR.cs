/*
 * Declares result-returning delegates with zero to four parameters, placed in the System
 * namespace.
 */
namespace System
{
    public delegate T ActionR<T>();

    public delegate T ActionR<T, S1>(S1 obj1);

    public delegate T ActionR<T, S1, S2>(S1 obj1, S2 obj2);

    public delegate T ActionR<T, S1, S2, S3>(S1 obj1, S2 obj, S3 obj3);

    public delegate T ActionR<T, S1, S2, S3, S4>(S1 obj1, S2 obj2, S3 obj3, S4 obj4);
}
