/*
 * Mutable record pairing a handler key with its role; HandlersFactory matches on both fields.
 */
using System;

namespace Correct.Medium.Domain.Handlers;

public class HandlerMetadata
{
    public string Key { get; set; }
    public HandlerTypes Type { get; set; }
}
