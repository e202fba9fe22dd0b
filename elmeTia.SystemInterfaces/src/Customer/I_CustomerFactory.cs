/*
 * Contract for creating, loading (by id or from a supplied object), saving and deleting disposable
 * customers.
 */
using System;

namespace elmeTia.SystemInterfaces.Customer
{
    public interface I_CustomerFactory : IDisposable
    {
        I_Customer CreateCustomer();
        I_Customer LoadCustomer(int vrpCustomerId);
        I_Customer LoadCustomer(object vrpCustomer);
        void SaveCustomer(I_Customer vrpCustomer);
        void DeleteCustomer(I_Customer vrpCustomer);
    }
}
