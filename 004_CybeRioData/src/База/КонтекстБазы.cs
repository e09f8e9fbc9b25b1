/*
 * Builds the EF Core model by replaying the migration snapshot onto the entity classes, so the
 * runtime mapping matches the migrated schema rather than what conventions would infer.
 * OnModelCreating copies tables, columns, keys and indexes in a first pass and relationships in a
 * second. It then drops any type or navigation the snapshot lacks and hides soft-deleted rows of
 * every Запись type behind a query filter. Both save overrides collect affected items from
 * ПересчётПереоценок before saving, save, then let it adjust and save its corrections once more.
 * ИдётПересчётПереоценок stops that nested save from starting another round.
 */
using System.Linq.Expressions;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using ЖурналОтмены = CybeRio.Data.Отмена.ЖурналОтмены;

namespace CybeRio.Data;

/// <summary>
/// Контекст базы <c>.дф</c>. Модель — модель последнего снимка миграций
/// (<see cref="Migrations.КонтекстБазыModelSnapshot"/>) и фильтр мягкого удаления.
/// </summary>
public sealed class КонтекстБазы(DbContextOptions<КонтекстБазы> настройки) : DbContext(настройки)
{
    /// <summary>Журнал отмены сессии; у контекста без сессии — <c>null</c>.</summary>
    public ЖурналОтмены? Отмена { get; init; }

    /// <summary>Идёт сохранение поправок переоценки: шапки операций не поднимаются.</summary>
    public bool ИдётПересчётПереоценок { get; private set; }

    public DbSet<Операция> Операции => Set<Операция>();
    public DbSet<ДвижениеПоСчёту> Движения => Set<ДвижениеПоСчёту>();
    public DbSet<СтрокаРазбиения> Разбиения => Set<СтрокаРазбиения>();
    public DbSet<Счёт> Счета => Set<Счёт>();
    public DbSet<Статья> Статьи => Set<Статья>();
    public DbSet<ЕдиницаУчёта> Единицы => Set<ЕдиницаУчёта>();
    public DbSet<Настройка> Настройки => Set<Настройка>();
    public DbSet<Проект> Проекты => Set<Проект>();
    public DbSet<Контакт> Контакты => Set<Контакт>();
    public DbSet<Магазин> Магазины => Set<Магазин>();
    public DbSet<Участник> Участники => Set<Участник>();
    public DbSet<Питомец> Питомцы => Set<Питомец>();
    public DbSet<Товар> Товары => Set<Товар>();
    public DbSet<Смысл> Смыслы => Set<Смысл>();
    public DbSet<Повторение> Повторения => Set<Повторение>();
    public DbSet<Машина> Машины => Set<Машина>();
    public DbSet<Срок> Сроки => Set<Срок>();
    public DbSet<Счётчик> Счётчики => Set<Счётчик>();
    public DbSet<Сверка> Сверки => Set<Сверка>();
    public DbSet<Сценарий> Сценарии => Set<Сценарий>();
    public DbSet<Эпоха> Эпохи => Set<Эпоха>();
    public DbSet<Вложение> Вложения => Set<Вложение>();
    public DbSet<ВложениеДанные> ДанныеВложений => Set<ВложениеДанные>();
    public DbSet<Примерка> Примерки => Set<Примерка>();
    public DbSet<СтрокаБюджета> СтрокиБюджета => Set<СтрокаБюджета>();
    public DbSet<ПериодБюджета> ПериодыБюджета => Set<ПериодБюджета>();
    public DbSet<СтрокаСценария> СтрокиСценариев => Set<СтрокаСценария>();
    public DbSet<ЗапускСценария> ЗапускиСценариев => Set<ЗапускСценария>();
    public DbSet<ВопросСценария> ВопросыСценариев => Set<ВопросСценария>();
    public DbSet<ЦенаЕдиницы> ЦеныЕдиниц => Set<ЦенаЕдиницы>();
    public DbSet<ДвижениеТовара> ДвиженияТовара => Set<ДвижениеТовара>();
    public DbSet<МестоТовара> МестаТовара => Set<МестоТовара>();
    public DbSet<ЕдиницаИзмерения> ЕдиницыИзмерения => Set<ЕдиницаИзмерения>();
    public DbSet<ЧеловекСемьи> ЛюдиСемьи => Set<ЧеловекСемьи>();
    public DbSet<ЗанятиеСемьи> ЗанятияСемьи => Set<ЗанятиеСемьи>();
    public DbSet<ПосещениеСемьи> ПосещенияСемьи => Set<ПосещениеСемьи>();
    public DbSet<ЛекарствоСемьи> ЛекарстваСемьи => Set<ЛекарствоСемьи>();
    public DbSet<КассаКласса> КассыКлассов => Set<КассаКласса>();
    public DbSet<СемьяКласса> СемьиКлассов => Set<СемьяКласса>();
    public DbSet<СборКассы> СборыКассы => Set<СборКассы>();
    public DbSet<ВзносКассы> ВзносыКассы => Set<ВзносКассы>();
    public DbSet<ЗанятиеПитомца> ЗанятияПитомцев => Set<ЗанятиеПитомца>();
    public DbSet<ПродукцияПитомца> ПродукцияПитомцев => Set<ПродукцияПитомца>();
    public DbSet<ПоголовьеПитомца> ПоголовьеПитомцев => Set<ПоголовьеПитомца>();
    public DbSet<ВесПитомца> ВесПитомцев => Set<ВесПитомца>();
    public DbSet<ПробегМашины> ПробегМашин => Set<ПробегМашины>();
    public DbSet<ОтметкаСрока> ОтметкиСроков => Set<ОтметкаСрока>();
    public DbSet<ПоказаниеСчётчика> ПоказанияСчётчиков => Set<ПоказаниеСчётчика>();
    public DbSet<ПамятьИмпорта> ПамятьИмпорта => Set<ПамятьИмпорта>();
    public DbSet<АватарУчастника> АватарыУчастников => Set<АватарУчастника>();
    public DbSet<КартинкаМашины> КартинкиМашин => Set<КартинкаМашины>();
    public DbSet<КартинкаПроекта> КартинкиПроектов => Set<КартинкаПроекта>();
    public DbSet<КартинкаТовара> КартинкиТоваров => Set<КартинкаТовара>();
    public DbSet<КартинкаМеста> КартинкиМест => Set<КартинкаМеста>();
    public DbSet<КартинкаЧеловека> КартинкиЛюдей => Set<КартинкаЧеловека>();
    public DbSet<КартинкаПитомца> КартинкиПитомцев => Set<КартинкаПитомца>();

    /// <summary>
    /// Модель снимка миграций, перенесённая на классы сущностей (снимок описывает их по именам,
    /// перечисления — числами), затем фильтр мягкого удаления на всех записях.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder модель)
    {
        // Reading Model from a new snapshot gives the model as last migrated, which names entities
        // only by their type names; it is read here and never changed.
        var образец = new Migrations.КонтекстБазыModelSnapshot().Model;
        // Resolves a snapshot entity to its class by looking up its full name in the assembly that
        // holds Запись; a name with no class there gives null, and model building then fails at
        // the Entity call.
        Type Класс(IReadOnlyTypeBase тип) => typeof(Запись).Assembly.GetType(тип.Name)!;
        foreach (var тип in образец.GetEntityTypes())
        {
            var b = модель.Entity(Класс(тип));
            b.ToTable(тип.GetTableName());
            foreach (var п in тип.GetProperties())
            {
                var с = b.Property(п.Name).HasColumnType(п.GetColumnType());
                // Required-ness is copied only for reference and Nullable<T> properties, because a
                // plain value-type property cannot be made optional and is already required.
                if (!с.Metadata.ClrType.IsValueType || Nullable.GetUnderlyingType(с.Metadata.ClrType) is not null) с.IsRequired(!п.IsNullable);
                if (п.GetMaxLength() is int длина) с.HasMaxLength(длина);
                // The annotation is tested instead of the value, so a snapshot default of null is
                // still copied while a column with no default gets none.
                if (п.FindAnnotation(RelationalAnnotationNames.DefaultValue) is not null) с.HasDefaultValue(п.GetDefaultValue());
                // Anything the snapshot does not generate on add is forced to never-generated, so
                // conventions cannot add generation (for example on a single integer key) that the
                // schema lacks.
                if (п.ValueGenerated == ValueGenerated.OnAdd) с.ValueGeneratedOnAdd(); else с.ValueGeneratedNever();
            }
            b.HasKey(тип.FindPrimaryKey()!.Properties.Select(п => п.Name).ToArray());
            // Class properties unknown to the snapshot map to no column; ToList copies the list
            // because Ignore changes the collection being enumerated.
            foreach (var лишнее in b.Metadata.GetProperties().Where(п => тип.FindProperty(п.Name) is null).ToList()) b.Ignore(лишнее.Name);
            foreach (var и in тип.GetIndexes())
            {
                var ив = b.HasIndex(и.Properties.Select(п => п.Name).ToArray(), и.GetDatabaseName()!).IsUnique(и.IsUnique);
                if (и.GetFilter() is { } фильтр) ив.HasFilter(фильтр);
            }
        }
        // Runs as a second pass so that every principal type already has its key configured when a
        // foreign key points to it.
        foreach (var тип in образец.GetEntityTypes())
            foreach (var с in тип.GetForeignKeys())
            {
                var b = модель.Entity(Класс(тип));
                var поля = с.Properties.Select(п => п.Name).ToArray();
                var к = b.HasOne(Класс(с.PrincipalEntityType), с.DependentToPrincipal?.Name);
                // For one-to-one the dependent type is passed to HasForeignKey because either side
                // could hold the key; a null navigation name leaves that side without a
                // navigation.
                if (с.IsUnique)
                    к.WithOne(с.PrincipalToDependent?.Name).HasForeignKey(Класс(тип), поля)
                        .OnDelete(с.DeleteBehavior).IsRequired(с.IsRequired).HasConstraintName(с.GetConstraintName());
                else
                    к.WithMany(с.PrincipalToDependent?.Name).HasForeignKey(поля)
                        .OnDelete(с.DeleteBehavior).IsRequired(с.IsRequired).HasConstraintName(с.GetConstraintName());
            }
        // Conventions may have pulled in extra types through navigations; types and navigations
        // the snapshot lacks are ignored, again over copied lists because the model changes while
        // iterating.
        foreach (var тип in модель.Model.GetEntityTypes().ToList())
        {
            var свой = образец.FindEntityType(тип.Name);
            if (свой is null) { модель.Ignore(тип.ClrType); continue; }
            foreach (var н in тип.GetNavigations().Where(н => свой.FindNavigation(н.Name) is null).ToList()) модель.Entity(тип.ClrType).Ignore(н.Name);
        }
        // Runs last, so the filter reaches only types that survived the ignores above.
        foreach (var тип in модель.Model.GetEntityTypes().Where(т => typeof(Запись).IsAssignableFrom(т.ClrType)).ToList())
        {
            // Builds з => з.УдаленоUtc == null for each type, so rows with a deletion time drop
            // out of every query that keeps filters; the null constant is typed DateTime? so both
            // operands of Expression.Equal match.
            var з = Expression.Parameter(тип.ClrType, "з");
            модель.Entity(тип.ClrType).HasQueryFilter(Expression.Lambda(Expression.Equal(
                Expression.Property(з, nameof(Запись.УдаленоUtc)), Expression.Constant(null, typeof(DateTime?))), з));
        }
    }

    /// <summary>Сохраняет, затем подгоняет суммы переоценок на затронутых счетах и сохраняет поправки.</summary>
    public override int SaveChanges(bool принятьВсё)
    {
        // During the correction round the flag is set, so the save goes straight to the base
        // without collecting again.
        if (ИдётПересчётПереоценок) return base.SaveChanges(принятьВсё);
        // Collected before the base save because, once changes are accepted, the tracker no longer
        // shows what was added, changed or deleted.
        var затронутые = ПересчётПереоценок.Затронутые(this);
        // The returned count is always that of this first save; corrections saved afterwards are
        // not added to it.
        var итог = base.SaveChanges(принятьВсё);
        if (затронутые.Count == 0) return итог;
        // The flag covers the second save and anything Подогнать saves itself; finally clears it
        // even if adjusting or saving throws, by which time the first save is already committed.
        ИдётПересчётПереоценок = true;
        try { if (ПересчётПереоценок.Подогнать(this, затронутые) > 0) base.SaveChanges(принятьВсё); }
        finally { ИдётПересчётПереоценок = false; }
        return итог;
    }

    /// <inheritdoc cref="SaveChanges(bool)"/>
    public override async Task<int> SaveChangesAsync(bool принятьВсё, CancellationToken отмена = default)
    {
        // Same order as the synchronous save; the token reaches both saves, so a cancellation
        // during the second leaves the first committed without its corrections.
        if (ИдётПересчётПереоценок) return await base.SaveChangesAsync(принятьВсё, отмена);
        var затронутые = ПересчётПереоценок.Затронутые(this);
        var итог = await base.SaveChangesAsync(принятьВсё, отмена);
        if (затронутые.Count == 0) return итог;
        ИдётПересчётПереоценок = true;
        try { if (ПересчётПереоценок.Подогнать(this, затронутые) > 0) await base.SaveChangesAsync(принятьВсё, отмена); }
        finally { ИдётПересчётПереоценок = false; }
        return итог;
    }
}
