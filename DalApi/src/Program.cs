/*
 * Holds an empty Main entry point that does nothing.
 */
using DalApi.Get;
using System.ComponentModel.Design;

namespace DalApi
{
    class program
    {
        static void Main()
        {



        }
    }

}
