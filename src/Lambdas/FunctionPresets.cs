/*
 * Supplies a shared stop predicate that never asks a raise loop to stop.
 */
using System;


namespace RenlaVan.Utilities.Lambdas
{
    public static class FunctionPresets
    {
        public static readonly Func<bool> NoStop = () => false;
    }
}
