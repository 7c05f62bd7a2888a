Blinking LED example (stand-in code example of the mirror on this machine)
