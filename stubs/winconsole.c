/* Stand-in for the Windows console calls of CyviVik.Beleg (kernel32.dll GetConsoleWindow,
   user32.dll ShowWindow), built as kernel32.dll.so and user32.dll.so off Windows:
   there is no console window to hide or show, so there is no window and nothing to do. */
void *GetConsoleWindow(void) { return 0; }

int ShowWindow(void *window, int command) { (void)window; (void)command; return 0; }
