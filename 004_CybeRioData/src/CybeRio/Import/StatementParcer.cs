/*
 * Reads a bank statement text file, extracts each transaction row with a regular expression, and
 * checks the rows against the header figures before returning them. Parse reads the header values
 * first: the period, the opening and closing balances, the declared turnover totals and the
 * terminal. It then parses the rows, collecting any per-line failures. Problems go into one error
 * list, and Parse throws a single BankStatementGrabberException listing them. On success every
 * returned import shares one BankStatement built from the header values.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using CybeRio.Core.Models;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Import;

public sealed partial class StatementParcer
{
    // ── Public API ────────────────────────────────────────────────────────────

    public List<BankStatementImport> Parse(string filePath, int bankAccountId)
    {
        var text = File.ReadAllText(filePath, Encoding.UTF8);
        // Splitting on '\n' alone leaves a trailing '\r' on lines from CRLF files; the row regex's
        // final (.*) absorbs it, and the header regexes are anchored only at the start.
        var lines = text.Split('\n');

        var dateCheck  = GetDateRange(lines);
        var openCheck  = GetBalanceCheck(lines, "Входящий остаток");
        var closeCheck = GetBalanceCheck(lines, "Исходящий остаток");
        var turnsCheck = GetTotalTurns(lines);
        // Header lookups scan the whole file independently, so header lines may appear anywhere,
        // even after the rows.
        var terminal   = GetTerminal(lines);
        var accntId    = bankAccountId;

        // Rows that fail to convert are not thrown here; their messages join the same error list
        // used by the checks below.
        var (rows, errors) = ParseRowsWithValidation(lines);

        var balanceOutcome = rows.Length > 0 ? rows[^1].BalanceOutcome : 0m;

        // An invalid account id does not stop parsing; it is reported together with every other
        // problem at the end.
        if (accntId <= 0) errors.Add($"Неизвестный номер расчётного счёта: {accntId}");

        // Validation
        if (rows.Length == 0)
        {
            // With no rows the remaining checks would index rows[0] and rows[^1], so this branch
            // throws first, including any earlier errors.
            errors.Add("Выписка содержит ноль транзакций");
            throw new BankStatementGrabberException($"Ошибка загрузки выписки:\n{string.Join("\n", errors)}");
        }
        {
            var plusTurn = rows.Where(r => r.AmountIncome > 0).Sum(r => r.AmountIncome);
            var minusTurn = rows.Where(r => r.AmountOutcome > 0).Sum(r => r.AmountOutcome);
            var lastBalance = rows[^1].BalanceOutcome;

            // Year 1 is default(DateTime), which GetDateRange returns when no period header
            // exists, so this also reports a missing header.
            if (dateCheck.dateFrom > dateCheck.dateTo || dateCheck.dateFrom.Year == 1 || dateCheck.dateTo.Year == 1)
                errors.Add($"Убывающие границы выписок: {dateCheck.dateFrom}, {dateCheck.dateTo}");

            if (rows[0].DocDate < dateCheck.dateFrom)
                errors.Add($"Первая транзакция [{rows[0]}] начинается ДО начала выписки {dateCheck.dateFrom}");

            if (rows[^1].DocDate > dateCheck.dateTo)
                errors.Add($"Последняя транзакция [{rows[^1]}] начинается ПОСЛЕ конца выписки {dateCheck.dateTo}");

            // For example, an opening balance of 100.00 with incoming 50.00 and outgoing 30.00
            // requires the last row's closing balance to be exactly 120.00.
            if ((openCheck + plusTurn - minusTurn) != lastBalance)
                errors.Add($"Входящий баланс [{openCheck}] + входящий оборот [{plusTurn}] - исходящий оборот [{minusTurn}] != исходящему балансу [{lastBalance}]");

            if (closeCheck != lastBalance)
                errors.Add($"Последняя транзакция исходящий баланс [{lastBalance}] != исходящему балансу из шапки документа [{closeCheck}]");

            if (plusTurn != turnsCheck.plus)
                errors.Add($"Сумма входящих транзакций [{plusTurn}] != заявленному входящему обороту [{turnsCheck.plus}]");

            if (minusTurn != turnsCheck.minus)
                errors.Add($"Сумма исходящих транзакций [{minusTurn}] != заявленному исходящему обороту [{turnsCheck.minus}]");

            if (rows.Any(r => r.BalanceOutcome != r.BalanceIncome + r.AmountIncome - r.AmountOutcome))
                errors.Add($" одна или несколько транзакций имеют несходящиеся балансы");

            // Every message added above is non-empty, so any recorded error leads to the throw.
            if (!string.IsNullOrEmpty(errors.FirstOrDefault()))
                throw new BankStatementGrabberException($"Ошибка загрузки выписки:\n{string.Join("\n", errors)}");
        }

        // One statement object is built and passed to every import, so all returned rows reference
        // the same instance.
        var stmt = new BankStatement
        {
            BankAccountId       = accntId,
            StatementFilename   = Path.GetFileName(filePath),
            DateFrom            = dateCheck.dateFrom,
            DateTo              = dateCheck.dateTo,
            BalanceOutcome      = balanceOutcome,
            CardInternalNumber  = terminal
        };

        var stmtImp = rows.Select(r => new BankStatementImport(r, stmt)).ToList(); 
        return stmtImp;
    }

    // ── Header ────────────────────────────────────────────────────────────────

    // "За период с: 15.07.2025 по: 21.07.2025"
    [GeneratedRegex(@"^За период с: (\d{2}\.\d{2}\.\d{4}) по: (\d{2}\.\d{2}\.\d{4})")]
    private static partial Regex PeriodHeaderRegex { get; }

    // "Входящий остаток RUB 2026515.63" / "Исходящий остаток RUB 2026218.39"
    [GeneratedRegex(@"^Входящий остаток \S+ (-?[\d ]+\.\d{2})")]
    private static partial Regex IncomingBalanceRegex3 { get; }

    /// <summary>
    /// The amount may contain spaces as thousands separators; GetBalanceCheck strips them before
    /// parsing.
    /// </summary>
    [GeneratedRegex(@"^Исходящий остаток \S+ (-?[\d ]+\.\d{2})")]
    private static partial Regex OutgoingBalanceRegex3 { get; }

    // "Итого обороты: 199969.77 200776.00"
    [GeneratedRegex(@"^Итого обороты: ([\d ]+\.\d{2}) ([\d ]+\.\d{2})")]
    private static partial Regex TotalsRegex2 { get; }

    // "Терминал: <имя терминала>"
    [GeneratedRegex(@"Терминал: (\S+?)\.?(?:\s|$)")]
    private static partial Regex TerminalLineRegex { get; }

    // ── Data row ──────────────────────────────────────────────────────────────

    // Groups:
    //   1 docDate
    //   2 docNumber
    //   3 counterparty code
    //   4 counterparty account
    //   5 amountIncome
    //   6 amountOutcome
    //   7 balanceOutcome
    //   8 rest of the line
    [GeneratedRegex(@"^\d+ (\d{2}\.\d{2}\.\d{4}) (\d+) (\S+) (\d{20}) ((?:\d{1,3} )*\d{1,3}\.\d{2}) ((?:\d{1,3} )*\d{1,3}\.\d{2}) (-?(?:\d{1,3} )*\d{1,3}\.\d{2})\s*(.*)$")]
    private static partial Regex StatementRowRegex { get; }

    // ── Helpers ───────────────────────────────────────────────────────────────

    private (StatementRow[] rows, List<string> errors) ParseRowsWithValidation(string[] lines)
    {
        var rows   = new List<StatementRow>();
        var errors = new List<string>();

        for (var i = 0; i < lines.Length; i++)
        {
            var line = lines[i];
            var m    = StatementRowRegex.Match(line);
            // Lines that do not match the full row pattern are skipped silently. These include
            // headers, totals and wrapped text, and also rows whose amounts are not grouped as 1–3
            // digits separated by single spaces.
            if (!m.Success) continue;

            try
            {
                rows.Add(new StatementRow(
                    DocDate:         StatementRow.ToDateTime(m.Groups[1].Value),
                    AmountIncome:    StatementRow.ToDecimal(m.Groups[5].Value),
                    AmountOutcome:   StatementRow.ToDecimal(m.Groups[6].Value),
                    BalanceOutcome:  StatementRow.ToDecimal(m.Groups[7].Value),
                    CounterpartyAcc: (m.Groups.Count == 8) ? null : m.Groups[4].Value.Trim(),
                    CounterpartyName:(m.Groups.Count == 8) ? null : m.Groups[3].Value.Trim(),
                    Description:     (m.Groups.Count == 8) ? null : m.Groups[8].Value.Trim()
                ));
            }
            catch (Exception ex)
            {
                // i + 1 gives a 1-based line number, and the raw line is attached so the failing
                // input is visible in the final message.
                errors.Add($"Строка {i + 1}: {ex.Message}\n  {line}");
            }
        }

        return (rows.ToArray(), errors);
    }

    /// <summary>
    /// Only the first period header counts; later ones are ignored.
    /// </summary>
    private static (DateTime dateFrom, DateTime dateTo) GetDateRange(string[] lines)
    {
        foreach (var line in lines)
        {
            var m = PeriodHeaderRegex.Match(line);
            if (!m.Success) continue;

            DateTime df = StatementRow.ToDateTime(m.Groups[1].Value), dt = StatementRow.ToDateTime(m.Groups[2].Value);
            return (df, dt);
        }
        return (new DateTime(), new DateTime());
    }

    private static decimal GetBalanceCheck(string[] lines, string prefix)
    {
        // Any prefix other than the incoming one selects the outgoing regex.
        var rx = prefix == "Входящий остаток" ? IncomingBalanceRegex3 : OutgoingBalanceRegex3;
        var balns = lines
            .Select(l => rx.Match(l))
            .Where(m => m.Success && m.Groups[1].Success)
            .Select(m => m.Groups[1].Value.Trim().Replace(" ", ""))
            .Take(1);
        // A missing balance line yields 0, which then feeds the balance checks in Parse.
        if (balns is null || !balns.Any() || string.IsNullOrEmpty(balns.First())) return 0;
        return decimal.Parse(balns.First().Replace(" ", ""), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Takes the first totals line whose pair is not both zero. The second number is treated as
    /// incoming and the first as outgoing. First throws InvalidOperationException when no such line
    /// exists, which escapes Parse outside the error list.
    /// </summary>
    private static (decimal plus, decimal minus) GetTotalTurns(string[] lines) =>
        (from l in lines
         select TotalsRegex2.Match(l) into m
         where m.Success
         select (plus : StatementRow.ToDecimal(m.Groups[2].Value), minus : StatementRow.ToDecimal(m.Groups[1].Value)) into res
         where !(res.plus == 0 && res.minus == 0)
         select res).First();

    /// <summary>
    /// The lazy capture drops one trailing dot before whitespace or end of line, so "Терминал: T1."
    /// yields "T1"; returns null when no line mentions a terminal.
    /// </summary>
    private static string? GetTerminal(string[] lines)
    {
        foreach (var line in lines)
        {
            var m = TerminalLineRegex.Match(line);
            if (m.Success) return m.Groups[1].Value.Trim();
        }
        return null;
    }
}

/// <summary>
/// Carries the combined, newline-separated validation messages that Parse produces.
/// </summary>
public sealed class BankStatementGrabberException(string message) : Exception(message)
{
}
