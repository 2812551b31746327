/*
 * Defines a Prism event whose payload describes a refresh or reset by state and action type, and
 * optionally by system, device and title. Each constructor that takes a system throws on a null
 * system, and each that takes a device throws on a null device, so a subscriber can count on them
 * being set when those overloads were used. The last overload sets neither, leaving both null. All
 * properties have private setters, so a payload cannot change after it is published.
 */
using Microsoft.Practices.Prism.Events;
using System;

namespace Talvevan.EZZone.UI.Infrastructure.Events
{
    public class RefreshResetEvent : CompositePresentationEvent <RefreshResetPayload>
    {

    }

    public class RefreshResetPayload
    {
        public RefreshResetEventState State { get; private set; }
        public Model.IEZSystem EZSystem { get; private set; }
        public Model.IDevice Device { get; private set; }
        public string Title { get; private set; }
        public RefreshResetActionType ActionType { get; private set; }
        public RefreshResetPayload(RefreshResetEventState state, Model.IEZSystem system, Model.IDevice device, RefreshResetActionType actionType)
        {
            if (system == null)
            {
                // The text goes into the paramName argument of ArgumentNullException, so the
                // exception reports "Invalid System" as the parameter name.
                throw new ArgumentNullException("Invalid System");
            }
            if(device == null)
            {
                throw new ArgumentNullException("Invalid Device");
            }
            State = state;
            EZSystem = system;
            Device = device;
            ActionType = actionType;
        }
        /// <summary>
        /// In this overload Device stays null, and the title is stored without any check.
        /// </summary>
        public RefreshResetPayload(RefreshResetEventState state, Model.IEZSystem system, string title, RefreshResetActionType actionType)
        {
            if (system == null)
            {
                throw new ArgumentNullException("Invalid System");
            }
            State = state;
            EZSystem = system;
            Title = title;
            ActionType = actionType;
        }
        public RefreshResetPayload(RefreshResetEventState state, Model.IEZSystem system, Model.IDevice device, string title, RefreshResetActionType actionType)
        {
            if (system == null)
            {
                throw new ArgumentNullException("Invalid System");
            }
            if (device == null)
            {
                throw new ArgumentNullException("Invalid Device");
            }
            State = state;
            EZSystem = system;
            Device = device;
            Title = title;
            ActionType = actionType;
        }
        /// <summary>
        /// EZSystem, Device and Title all stay null here, so subscribers must check them before
        /// use.
        /// </summary>
        public RefreshResetPayload(RefreshResetEventState state, RefreshResetActionType actionType)
        {
            State = state;
            ActionType = actionType;
        }
    }
}
