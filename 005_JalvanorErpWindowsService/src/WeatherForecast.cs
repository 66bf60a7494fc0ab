/*
 * Weather record: date, Celsius reading, optional summary, and Fahrenheit derived from Celsius.
 */
namespace Jalvanor.Erp.Windows.Service;

public class WeatherForecast
{
    public DateTime Date { get; set; }

    public int TemperatureC { get; set; }

    public int TemperatureF => 32 + (int)(TemperatureC / 0.5556);

    public string? Summary { get; set; }
}
