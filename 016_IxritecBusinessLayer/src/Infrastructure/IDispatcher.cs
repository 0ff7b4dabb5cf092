/*
 * Abstraction that takes an Action to run; where and when it runs is left to implementers.
 */
using System;

namespace Ixritec.BusinessLayer.Infrastructure
{
    public interface IDispatcher
    {
        void Dispatch(Action action);
    }
}
