using System.Text.Json;
using System.Text.Json.Serialization;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Анкета машины: название, госномер, привязка к счёту и проекту, примечание,
/// кузов и цвет.
/// </summary>
public sealed record ДанныеМашины(string Название, string? Госномер = null, Guid? СчётИд = null,
                                   Guid? ПроектИд = null, string? Примечание = null,
                                   string? Кузов = null, string? Цвет = null);
