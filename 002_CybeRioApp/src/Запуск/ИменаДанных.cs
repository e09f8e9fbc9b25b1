// Пространства CybeRio.Data, к которым файлы программы обращаются коротким именем (Настройки.…, Открытие.…, ИмпортВыписок.…).
global using Настройки = CybeRio.Data.Настройки;
global using Открытие = CybeRio.Data.Открытие;
global using ИмпортВыписок = CybeRio.Data.ИмпортВыписок;
