/*
 * Immutable record that pairs an optional identifier with a key, a caption and a default text.
 */
using System;
using CybeRio.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.IO.Compression;
using System.Text.Json;

namespace CybeRio.Data.Сценарии;

public sealed record ВопросП(Guid? Ид, string Ключ, string Подпись, string Умолчание);
